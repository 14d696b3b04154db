/*
 * Root of an SVG document for XmlSerializer in the SVG namespace, holding its g groups, size and a
 * custom origin attribute. GetOrigin turns the origin string into a Point.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
    [XmlRoot("svg", Namespace = "http://www.w3.org/2000/svg", IsNullable = false)]
    public class Svg
    {
        [XmlElement("g")]
        public List<Group> Groups { get; set; }

        [XmlAttribute("width")]
        public double Width { get; set; }
        [XmlAttribute("height")]
        public double Height { get; set; }

        [XmlAttribute("origin")]
        public string Origin { get; set; }

        /// <summary>
        /// Parses Origin as "x y" with invariant culture, e.g. "12.5 40" gives (12.5, 40).
        /// </summary>
        public Point GetOrigin()
        {
            string[] origins = Origin.Split(' ');
            if (origins.Length == 2)
            {
                double xCoord = double.Parse(origins[0], CultureInfo.InvariantCulture);
                double yCoord = double.Parse(origins[1], CultureInfo.InvariantCulture);
                return new Point { X = xCoord, Y = yCoord };
            }
            else
            {
                // Any other number of space-separated parts, such as "5" or "1 2 3", falls back to
                // (0, 0).
                return new Point { X = 0.0, Y = 0.0 };
            }
        }
    }
}
