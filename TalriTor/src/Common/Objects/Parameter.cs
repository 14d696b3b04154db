/*
 * Holds the data for one parameter: its name, Guid as text, value, type and units as ints, and
 * instance, shared and IFC flags. Of these, only Group is serialized as an XML attribute.
 */
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public class Parameter
    {
        public string Name { get; set; }
        public bool IsIfc { get; set; }
        public bool IsShared { get; set; }
        public string Guid { get; set; }
        public string Value { get; set; }
        public int ParameterType { get; set; }
        public bool IsInstance { get; set; }
        public int Units { get; set; }

        [XmlAttribute]
        public int Group { get; set; }
    }
}
