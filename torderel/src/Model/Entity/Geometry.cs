/*
 * Describes the GEOMETRY element as a list of POLYGON elements, each with its normal, sandwich
 * reference, anchor density, wind loads, and outline and hole polylines built from Point lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torderel.Model.Entity
{
    /// <summary>
    /// Geometrie v xml
    /// </summary>
    [XmlType(TypeName = "GEOMETRY")]
    public class Geometry
    {
        [XmlElement("POLYGON")]
        public List<Polygon> Polygons { get; set; }
    }

    /// <summary>
    /// XmlInclude makes the serializer aware of the Outline and Hole subtypes wherever a Polyline
    /// is handled.
    /// </summary>
    [XmlInclude(typeof(Outline))]
    [XmlInclude(typeof(Hole))]
    [System.Serializable]
    public class Polyline : List<Point>
    {
    }

    public class Hole : Polyline { }
    public class Outline : Polyline { }

    /// <summary>
    /// Plocha prvku v xml
    /// </summary>
    [XmlType(TypeName = "POLYGON")]
    public class Polygon
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("NORMAL")]
        public Point Normal { get; set; }

        [XmlElement("SANDWICH_DEF_ID")]
        public int SandwichDefinitionId { get; set; }

        [XmlElement("ANCHOR_DENSITY")]
        public int AnchorDensity { get; set; }

        [XmlElement("WINDLOAD")]
        public double WindLoad { get; set; }

        [XmlElement("WINDLOAD_PUSH")]
        public double WindLoadPush { get; set; }

        private List<Polyline> polylines;
        /// <summary>
        /// The two XmlElement attributes choose the element name by runtime type: Outline items
        /// become OUTLINE and Hole items HOLE, and are read back as the matching subtype. The
        /// getter creates an empty list on first access, so callers can add items without a null
        /// check.
        /// </summary>
        [XmlElement("OUTLINE", typeof(Outline))]
        [XmlElement("HOLE", typeof(Hole))]
        public List<Polyline> Polylines { get => polylines ??= new List<Polyline>(); set => polylines = value; }

        /// <summary>
        /// Held in memory only, never written to or read from XML.
        /// </summary>
        [XmlIgnore]
        public int LoadNumber { get; set; }
    }
}
