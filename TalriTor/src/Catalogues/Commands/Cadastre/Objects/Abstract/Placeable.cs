/*
 * Holds an x/y position read from XML attributes and returns it as a new Point built from those
 * two values.
 */
using System.Xml.Serialization;
using TalriTor.Cadastre.Objects;

namespace TalriTor.Catalogues.Commands.Cadastre.Objects.Abstract
{
    public class Placeable
    {
        [XmlAttribute("x")]
        public double X { get; set; }
        [XmlAttribute("y")]
        public double Y { get; set; }
        public Point GetPosition()
        {
            Point position = new Point();
            position.X = X;
            position.Y = Y;
            return position;
        }
    }

}
