using System.Collections.Generic;
using System.Xml.Serialization;

namespace torderel.Model.Revit.UserData
{
    /// <summary>
    /// Written as the bare text of its element, holding the GUID string.
    /// </summary>
    public class CalraliaSurface
    {
        [XmlText]
        public string Guid { get; set; }
    }

    /// <summary>
    /// Skladba v xml
    /// </summary>
    public class Composition
    {
        /// <summary>
        /// Each sandwich is a repeated Sandwich element directly inside the composition, without a
        /// wrapping list element.
        /// </summary>
        [XmlElement("Sandwich")]
        public List<UserSandwich> Sandwiches { get; set; }

        public CalraliaSurface CalraliaSurface { get; set; }

        /// <summary>
        /// Název profilu
        /// </summary>
        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// Podepisující výrobci profilu
        /// </summary>
        [XmlIgnore]
        public string Manufacturers { get; set; }

        /// <summary>
        /// O true - hodnoty sendvičů v profilu byly změněny oproti Revitu 
        /// </summary>
        [XmlIgnore]
        public bool IsModified { get; set; }
        /// <summary>
        /// Like the properties above, Note exists only in the program and never in the xml.
        /// </summary>
        [XmlIgnore]
        public string Note { get; set; }
    }
}
