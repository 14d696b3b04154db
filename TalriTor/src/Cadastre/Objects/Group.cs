using System.Collections.Generic;
using System.Xml.Serialization;
using TalriTor.Catalogues.Commands.Cadastre.Objects;
using TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract;

namespace TalriTor.Cadastre.Objects
{
    /// <summary>
    /// A map layer: an SVG &lt;g&gt; with its paths, texts and images and the text and line style
    /// they are drawn with. Color is "r,g,b"; Layer is the group's id.
    /// </summary>
    public class Group : Transformable
    {
        [XmlAttribute("id")]
        public string Layer { get; set; }

        [XmlAttribute("text-style")]
        public string TextStyle { get; set; }
        [XmlAttribute("font-family")]
        public string FontName { get; set; }
        [XmlAttribute("font-size")]
        public double FontSize { get; set; }
        [XmlAttribute("font-bold")]
        public bool IsBold { get; set; }
        [XmlAttribute("font-italic")]
        public bool IsItalic { get; set; }

        [XmlAttribute("line-style")]
        public string LineStyle { get; set; }
        [XmlAttribute("pen")]
        public int Pen { get; set; }
        [XmlAttribute("color")]
        public string Color { get; set; }

        [XmlElement("path")]
        public List<Path> Paths { get; set; } = new List<Path>();
        [XmlElement("text")]
        public List<Label> Labels { get; set; } = new List<Label>();
        [XmlElement("image")]
        public List<SvgImage> Images { get; set; } = new List<SvgImage>();
    }
}
