using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Catalogue colour as red, green and blue bytes.
    /// </summary>
    public class Color
    {
        [XmlAttribute]
        public byte R { get; set; }
        [XmlAttribute]
        public byte G { get; set; }
        [XmlAttribute]
        public byte B { get; set; }

        public Autodesk.Revit.DB.Color GetRvtColor()
        {
            return new Autodesk.Revit.DB.Color(R, G, B);
        }
    }
}
