/*
 * A plain data holder for one layer of a Sandwich, whose dispose disposes each layer's material.
 */
using System.Xml.Serialization;

namespace TalriTor.Common.Objects
{
    public class Layer
    {
        public int Order { get; set; }
        public Material Material { get; set; }
        public double Width { get; set; }
        public int Priority { get; set; }
        public bool IsCore { get; set; }

        public bool IsWrapping { get; set; }
    }
}
