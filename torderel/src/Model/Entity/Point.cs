/*
 * Maps a 3D point to a POINT element, with x, y and z written as attributes.
 */
using System.Xml.Serialization;

namespace torderel.Model.Entity
{
    [XmlType(TypeName = "POINT")]
    public class Point
    {
        [XmlAttribute("x")]
        public double X { get; set; }

        [XmlAttribute("y")]
        public double Y { get; set; }

        [XmlAttribute("z")]
        public double Z { get; set; }
    }
}
