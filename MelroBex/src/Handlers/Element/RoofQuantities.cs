/*
 * Roof quantity section: the layered base output, then a gross/net volume group, a surface group
 * with top and bottom net and gross values, and flat area and perimeter keys. Every key except
 * layers is written even when its value is zero.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class RoofQuantities : ElementHandler.LayeredQuantitiesBase
    {
        public double GrossVolume { get; set; }
        public double NetVolume { get; set; }

        public double TopNetSurface { get; set; }
        public double BottomNetSurface { get; set; }

        public double TopGrossSurface { get; set; }
        public double BottomGrossSurface { get; set; }

        public double Area { get; set; }
        public double Perimeter { get; set; }

        public override JObject ToJson()
        {
            // Starting from the base JSON places any layers key before the roof keys.
            JObject result = base.ToJson();

            result["volume"] = new JObject{
                ["gross"]       = GrossVolume,
                ["net"]         = NetVolume
            };

            result["surface"] = new JObject
            {
                ["top_net"]         = TopNetSurface,
                ["bottom_net"]      = BottomNetSurface,
                ["top_gross"]       = TopGrossSurface,
                ["bottom_gross"]    = BottomGrossSurface
            };

            result["area"]             = Area;
            result["perimeter"]        = Perimeter;

            return result;
        }
    }
}
