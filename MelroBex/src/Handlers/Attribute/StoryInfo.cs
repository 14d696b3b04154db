/*
 * Represents a story as a flat record of number, name, level and height. It replaces the base
 * nested header/details JSON with a single flat object, reports itself as its own attributes, and
 * has no user data.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using MelroBex.UserData;

namespace MelroBex.Handlers.Attribute {
	public class StoryInfo : AttributeHandler.AttributeInfo {
		public int Nr { get; set; }

		public double Level { get; set; }
		public double Height { get; set; }

		/// <summary>
		/// The property flags are ignored; a story always carries all of its fields.
		/// </summary>
		internal StoryInfo (string id, AttributeProperty properties) : base (id, AttributeType.Story)
		{
		}

		/// <summary>
		/// Reads every key from the top level and does not unwrap a "header" object; absent keys
		/// leave values unchanged.
		/// </summary>
		public override void FromJson (JObject source)
		{
			JToken aValue;

			if (source.TryGetValue ("name", out aValue)) {
				this.Name = (string)aValue;
			}

			if (source.TryGetValue ("nr", out aValue)) {
				this.Nr = (int)aValue;
			}

			if (source.TryGetValue ("level", out aValue)) {
				this.Level = (double)aValue;
			}

			if (source.TryGetValue ("height", out aValue)) {
				this.Height = (double)aValue;
			}
		}

		public override JObject ToJson ()
		{
			// Unlike the base layout, this writes no "type" or "modified" keys.
			return new JObject () {
				["id"] = this.Id,
				["nr"] = this.Nr,
				["name"] = this.Name,
				["level"] = this.Level,
				["height"] = this.Height
			};
		}

		public override IJsonDeSerializable GetAttributes ()
		{
			return this;
		}

		public override SolveriaUserData GetUserData ()
		{
			// Because this is null, user-data filters treat every story as having no user data.
			return null;
		}
	}

}
