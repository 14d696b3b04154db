/*
 * Placement section for roofs; always serializes as an empty object.
 */
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class RoofPlacement : IJsonSerializable
    {
        public JObject ToJson()
        {
            return new JObject();
        }
    }
}
