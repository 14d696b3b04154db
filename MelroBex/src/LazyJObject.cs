using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	/// <summary>
	/// Defers serialization: the JSON text is fetched from the source only when written, and
	/// inserted raw without validation.
	/// </summary>
	public class LazyJObject : JObject
	{
		IJsonStringable source;

		public LazyJObject(IJsonStringable source)
		{
			this.source = source;
		}

		public override void WriteTo(JsonWriter writer, params JsonConverter[] converters)
		{
			writer.WriteRawValue(source.ToJsonString());
		}
	}
}
