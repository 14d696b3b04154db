using System.Collections.Generic;
using System.Xml.Serialization;
using MelroBex.UserData;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Catalogue product: the common descriptive texts, the product's parameters and its user
    /// data. UserData is not in the serialized XML; XmlParser reads it with MelroBex.
    /// </summary>
    public class BaseProduct : XmlObject
    {
        public string Manufacturer { get; set; }
        public string Url { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public string Model { get; set; }
        public string Cost { get; set; }
        public string Placeholder { get; set; }

        public List<Parameter> Parameters { get; set; } = new List<Parameter>();
        public List<BuildInParam> BuildInParams { get; set; }

        [XmlIgnore]
        public SolveriaUserData UserData { get; set; }
    }
}
