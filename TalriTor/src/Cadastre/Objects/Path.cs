/*
 * Maps an SVG path element (id, style and the d coordinate string) for XmlSerializer and turns its
 * coordinates into points. GetPoints reads only the coordinates of the first move command, so
 * GetSubPaths can split a multi-figure path into one Path per uppercase M, copying Id and Style,
 * before each piece is read. Closed is not read from XML; GetPoints sets it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace TalriTor.Cadastre.Objects
{
    public class Path
    {
        [XmlAttribute("id")]
        public string Id { get; set; }

        [XmlAttribute("style")]
        public string Style { get; set; }

        [XmlAttribute("d")]
        public string Coords { get; set; }

        /// <summary>
        /// Set to true by GetPoints when Coords ends in Z; nothing here resets it to false.
        /// </summary>
        public bool Closed { get; set; }

        public IEnumerable<Point> GetPoints()
        {
            // GetPoints is an iterator, so this check runs only once enumeration starts, not when
            // GetPoints is called.
            if (Coords.TrimEnd().EndsWith("Z"))
            {
                Closed = true;
            }
            // Group 2 takes everything after the first M or m up to the next letter, e.g. "M 1,2
            // 3,4 Z" gives " 1,2 3,4 ", trimmed to "1,2 3,4".
            string pattern = "(M|m)([^(a-z|A-Z)]*)";
            Match match = Regex.Match(Coords, pattern);
            string pathCoords = string.Empty;
            // With no M, pathCoords stays empty and the single empty token below makes
            // double.Parse throw.
            if (match.Success && match.Groups.Count == 3)
            {
                pathCoords = match.Groups[2].Value;
            }

            // Points must be "x,y" pairs separated by single spaces; a doubled space gives an
            // empty token that fails to parse.
            string[] points = pathCoords.Trim().Split(' ');
            foreach (string point in points)
            {
                string[] coords = point.Split(',');
                yield return new Point
                {
                    X = double.Parse(coords[0], CultureInfo.InvariantCulture),
                    Y = double.Parse(coords[1], CultureInfo.InvariantCulture)
                };
            }
        }

        public IEnumerable<Path> GetSubPaths()
        {
            // Only uppercase M splits, e.g. "M0,0 1,1 ZM2,2 3,3 Z" gives "M0,0 1,1 Z" and "M2,2
            // 3,3 Z".
            string[] subCoords = Coords.Split('M');
            foreach (string currentCoord in subCoords)
            {
                // Skips the empty piece that comes before a leading M.
                if (string.IsNullOrEmpty(currentCoord))
                {
                    continue;
                }
                // path start with M
                yield return new Path
                {
                    Coords = string.Format("M{0}", currentCoord),
                    Id = this.Id,
                    Style = this.Style
                };
            }

            yield break;
        }
    }
}
