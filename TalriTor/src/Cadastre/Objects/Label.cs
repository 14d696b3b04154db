using System.Xml.Serialization;
using TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract;

namespace TalriTor.Cadastre.Objects
{
    /// <summary>
    /// An SVG &lt;text&gt; of the map: its x and y and the text itself.
    /// </summary>
    public class Label : Placeable
    {
        [XmlText]
        public string Text { get; set; }
    }
}
