using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Value of a Revit built-in parameter: Definition is the BuiltInParameter number, Unit the
    /// DisplayUnitType number of Value, or -1 when Value is text.
    /// </summary>
    public class BuildInParam
    {
        [XmlAttribute]
        public int Definition { get; set; }
        [XmlAttribute]
        public int Unit { get; set; } = -1;
        [XmlText]
        public string Value { get; set; }
    }
}
