using System.IO;
using System.Xml.Serialization;
using TalriTor.Common;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects
{
    /// <summary>
    /// An SVG &lt;image&gt; of the map (an ortho photo of the package). href names the image
    /// file, which the package extraction put into FilesDir; width and height are in meters.
    /// </summary>
    public class SvgImage
    {
        [XmlAttribute("href", Namespace = "http://www.w3.org/1999/xlink")]
        public string ImageFile { get; set; }
        [XmlAttribute("width")]
        public double Width { get; set; }
        [XmlAttribute("height")]
        public double Height { get; set; }

        [XmlIgnore]
        public string ImageFilePath
        {
            get { return Settings.Instance.FilesDir + System.IO.Path.GetFileName(ImageFile); }
        }

        [XmlIgnore]
        public bool ImageFilePathExists
        {
            get { return !string.IsNullOrEmpty(ImageFile) && File.Exists(ImageFilePath); }
        }
    }
}
