/*
 * Defines the root DATA element that XmlSerializer writes for the standalone program: wind and
 * terrain inputs, site distances, sandwich definitions and the polygon geometry.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace torderel.Model.Entity
{
    /// <summary>
    /// Výstupní data pro standalone program v xml
    /// </summary>
    [XmlType(TypeName = "DATA")]
    public class AnchorData
    {
        [XmlElement("COMPUTATION_TYPE")]
        public string ComputationType { get; set; }

        [XmlElement("WIND_SPEED")]
        public double WindSpeed { get; set; }

        [XmlElement("WIND_CATEGORY")]
        public int WindCategory { get; set; }

        [XmlElement("TERRAIN_CATEGORY")]
        public int TerrainCategory { get; set; }

        [XmlElement("TERRAIN_DISTANCE")]
        public double TerrainDistance { get; set; }

        [XmlElement("TERRAIN_ALTITUDE")]
        public double TerrainAltitude { get; set; }

        /// <summary>
        /// Named for the coast in code but written as SITE_SEA_DISTANCE in the XML.
        /// </summary>
        [XmlElement("SITE_SEA_DISTANCE")]
        public double SiteCoastDistance { get; set; }

        [XmlElement("SITE_URBAN_AREA_DISTANCE")]
        public double SiteUrbanAreaDistance { get; set; }

        /// <summary>
        /// XmlElement on a list writes each entry as a repeated SANDWICH_DEF element directly under
        /// DATA, with no wrapping element.
        /// </summary>
        [XmlElement("SANDWICH_DEF")]
        public List<SandwichDefinition> SandwichDefinitions { get; set; }


        [XmlElement("GEOMETRY")]
        public Geometry Geometry { get; set; }
    }
}
