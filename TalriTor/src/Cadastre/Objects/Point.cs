/*
 * Plain pair of double coordinates used for path vertices and the SVG origin.
 */
namespace TalriTor.Cadastre.Objects
{
    public class Point
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
