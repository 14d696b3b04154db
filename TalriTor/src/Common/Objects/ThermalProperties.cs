using System.Collections.Generic;

namespace TalriTor.Common.Objects
{
    /// <summary>
    /// Thermal asset of a catalogue material, in SI units: W/(m·K), kg/m³, J/(kg·K).
    /// </summary>
    public class ThermalProperties
    {
        public string Name { get; set; }
        public int StructuralBehavior { get; set; }
        public double ThermalConductivity { get; set; }
        public double Density { get; set; }
        public double SpecificHeat { get; set; }
        public bool TransmitsLight { get; set; }
        public List<BuildInParam> BuildInParams { get; set; }
    }
}
