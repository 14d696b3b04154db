/*
 * A serializable description of one parameter, with plain get and set properties over private
 * fields. The parameter type, units and group are kept as integers rather than Revit enums. The
 * guid is kept as a string, so a malformed value only fails when something parses it.
 */
using System;
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public class Parameter
    {
        private string _name;
        private bool _isIfc;
        private bool _isShared;
        private string _guid;
        private string _value;
        private int _parameterType;
        private bool _isInstance;
        private int _units;
        private int _group;

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public bool IsIfc
        {
            get { return _isIfc; }
            set { _isIfc = value; }
        }

        public bool IsShared
        {
            get { return _isShared; }
            set { _isShared = value; }
        }

        public string Guid
        {
            get { return _guid; }
            set { _guid = value; }
        }

        public string Value
        {
            get { return _value; }
            set { _value = value; }
        }

        public int ParameterType
        {
            get { return _parameterType; }
            set { _parameterType = value; }
        }

        public bool IsInstance
        {
            get { return _isInstance; }
            set { _isInstance = value; }
        }

        public int Units
        {
            get { return _units; }
            set { _units = value; }
        }

        /// <summary>
        /// Group is serialized as an attribute on the parameter's XML element; the other properties
        /// use the serializer's default element form.
        /// </summary>
        [XmlAttribute()]
        public int Group
        {
            get { return _group; }
            set { _group = value; }
        }
    }
}
