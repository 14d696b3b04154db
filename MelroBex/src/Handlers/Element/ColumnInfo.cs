using MelroBex.UserData;
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class ColumnAttributes : ElementHandler.StructureAttributes
    {
        public ColumnAttributes()
        {
        }
    }
    
    public class ColumnPlacement : IJsonSerializable
    {
        /// <summary>
        /// Placement serializes as an empty object.
        /// </summary>
        public JObject ToJson()
        {
            return new JObject();
        }
    }
    
    public class ColumnQuantities : IJsonSerializable
    {
        public double CoreSurface { get; set; }
        public double CoreVolume { get; set; }
        public double CoreTopSurface { get; set; }
        public double CoreBottomSurface { get; set; }
        public double VeneSurface { get; set; }
        public double VeneVolume { get; set; }
        public double VeneTopSurface { get; set; }
        public double VeneBottomSurface { get; set; }
        public double Area { get; set; }
        public double Perimeter { get; set; }
        public double MinHeight { get; set; }
        public double MaxHeight { get; set; }
        
        public JObject ToJson()
        {
            // The volume total is core plus vene, for example 3 + 1 = 4. The surface total adds
            // only CoreSurface and VeneSurface, so the top and bottom figures are reported but not
            // summed.
            return new JObject()
            {
                ["volume"] = new JObject()
                {
                    ["core"] = CoreVolume,
                    ["vene"] = VeneVolume,
                    ["total"] = (CoreVolume + VeneVolume)
                },
                ["surface"] = new JObject()
                {
                    ["core"] = CoreSurface,
                    ["core_top"] = CoreTopSurface,
                    ["core_bottom"] = CoreBottomSurface,
                    ["vene"] = VeneSurface,
                    ["vene_top"] = VeneTopSurface,
                    ["vene_bottom"] = VeneBottomSurface,
                    ["total"] = (CoreSurface + VeneSurface)
                },
                ["area"] = Area,
                ["perimeter"] = Perimeter,
                ["height"] = new JObject()
                {
                    ["min"] = MinHeight,
                    ["max"] = MaxHeight
                }
            };
        }
    }
}
