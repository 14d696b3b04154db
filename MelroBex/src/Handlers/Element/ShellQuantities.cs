/*
 * Shell quantity section: the layered base output, then a gross/net volume group, a surface group
 * of reference-side, opposite-side and edge values, and flat area and perimeter keys. Every key
 * except layers is written even when its value is zero.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class ShellQuantities : ElementHandler.LayeredQuantitiesBase
    {
        public double GrossVolume { get; set; }
        public double NetVolume { get; set; }

        public double ReferenceNetSurface { get; set; }
        public double OppositeNetSurface { get; set; }

        public double ReferenceGrossSurface { get; set; }
        public double OppositeGrossSurface { get; set; }

        public double EdgeSurface { get; set; }

        public double Area { get; set; }
        public double Perimeter { get; set; }

        public override JObject ToJson()
        {
            // Starting from the base JSON places any layers key before the shell keys.
            JObject result = base.ToJson();

            result["volume"] = new JObject
            {
                ["gross"] = GrossVolume,
                ["net"] = NetVolume
            };

            result["surface"] = new JObject
            {
                ["reference_net"] = ReferenceNetSurface,
                ["opposite_net"] = OppositeNetSurface,

                ["reference_gross"] = ReferenceGrossSurface,
                ["opposite_gross"] = OppositeGrossSurface,

                ["edge"] = EdgeSurface
            };

            result["area"] = Area;
            result["perimeter"] = Perimeter;

            return result;
        }
    }
}
