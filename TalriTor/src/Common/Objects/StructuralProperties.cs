using System.Collections.Generic;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Structural asset of a catalogue material; Density in kg/m³.
    /// </summary>
    public class StructuralProperties
    {
        public string Name { get; set; }
        public int Behavior { get; set; }
        public int StructuralAssetClass { get; set; }
        public double Density { get; set; }
        public List<BuildInParam> BuildInParams { get; set; }
    }
}
