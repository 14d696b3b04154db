/*
 * Slab quantity section: the layered base output, then a volume group, perimeter, and a surface
 * group holding net and gross values for top, bottom and edge. Unlike roofs and shells it writes
 * no area key, and every key except layers is written even when zero.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class SlabQuantities : ElementHandler.LayeredQuantitiesBase
    {
        public double GrossVolume { get; set; }
        public double NetVolume { get; set; }

        public double Perimeter { get; set; }

        public double TopNetSurface { get; set; }
        public double TopGrossSurface { get; set; }

        public double BottomNetSurface { get; set; }
        public double BottomGrossSurface { get; set; }

        public double EdgeNetSurface { get; set; }
        public double EdgeGrossSurface { get; set; }

        public override JObject ToJson()
        {
            // Starting from the base JSON places any layers key before the slab keys.
            JObject result = base.ToJson();

            result["volume"] = new JObject
            {
                ["gross"] = GrossVolume,
                ["net"] = NetVolume
            };

            result["perimeter"] = Perimeter;

            result["surface"] = new JObject
            {
                ["top_net"] = TopNetSurface,
                ["top_gross"] = TopGrossSurface,

                ["bottom_net"] = BottomNetSurface,
                ["bottom_gross"] = BottomGrossSurface,

                ["edge_net"] = EdgeNetSurface,
                ["edge_gross"] = EdgeGrossSurface
            };

            return result;
        }
    }
}
