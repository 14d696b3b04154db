using System.Xml.Serialization;

namespace torderel.Model.Entity
{
    /// <summary>
    /// Skladba s vybranou kotvou v xml: one per wall type, matched by polygons through SANDWICH_DEF_ID.
    /// </summary>
    [XmlType(TypeName = "SANDWICH_DEF")]
    public class SandwichDefinition
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("NAME")]
        public string Name { get; set; }

        [XmlElement("INSULATION_TYPE")]
        public string InsulationType { get; set; }

        [XmlElement("UNDERLAY_TYPE")]
        public string UnderlayType { get; set; }

        [XmlElement("ANCHOR_NAME")]
        public string AnchorName { get; set; }

        [XmlElement("MONTAGE_TYPE")]
        public string MontageType { get; set; }

        /// <summary>
        /// Pull-through resistance in the panel (kN).
        /// </summary>
        [XmlElement("R_PANEL")]
        public double Rpanel { get; set; }

        /// <summary>
        /// Pull-through resistance at the panel joints (kN).
        /// </summary>
        [XmlElement("R_JOINT")]
        public double Rjoint { get; set; }

        /// <summary>
        /// Characteristic pull-out resistance of the anchor in the substrate (kN).
        /// </summary>
        [XmlElement("NRK")]
        public double Nrk { get; set; }

        [XmlElement("SYSTEM_KLASSE")]
        public string SystemKlasse { get; set; }

        [XmlElement("ETICS_DENSITY")]
        public double EticsDensity { get; set; }

        /// <summary>
        /// 0 T-schema, 1 W-schema, 2 in the panel axis (P).
        /// </summary>
        [XmlElement("ANCHOR_SCHEMA")]
        public int AnchorSchema { get; set; }
    }
}
