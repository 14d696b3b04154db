/*
 * Reads and writes building-material attribute data as JSON. BuildingMaterialAttributes adds an
 * optional full description to the base product attributes. BuildingMaterialInfo holds an
 * attributes object and a user-data object, each created empty only when its property flag is set.
 * Callers reach both through GetAttributes and GetUserData, which return null for any part that
 * was not requested.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelroBex.UserData;

namespace MelroBex.Handlers.Attribute {
	public class BuildingMaterialAttributes : AttributeHandler.ProductAttributes {
		public string FullDescription { get; set; }

		public override void FromJson (JObject source)
		{
			// Base fields are read first; a missing full_description key leaves the earlier value
			// unchanged.
			base.FromJson (source);
			JToken aValue;
			if (source.TryGetValue ("full_description", out aValue)) {
				this.FullDescription = (string)aValue;
			}
		}

		public override JObject ToJson ()
		{
			var aJson = base.ToJson ();

			// A null description is left out rather than written as JSON null, but an empty string
			// is still written.
			if (FullDescription != null) {
				aJson ["full_description"] = FullDescription;
			}

			return aJson;
		}
	}

	public class BuildingMaterialInfo : AttributeHandler.AttributeInfo {
		public readonly BuildingMaterialAttributes attributes;
		public readonly SolveriaUserData userData;

		/// <summary>
		/// For example, EDetails alone creates attributes and leaves userData null.
		/// </summary>
		internal BuildingMaterialInfo (string id, AttributeProperty properties) : base (id, AttributeType.BuildingMaterial)
		{
			if (properties.HasFlag (AttributeProperty.EDetails)) {
				attributes = new BuildingMaterialAttributes ();
			}

			if (properties.HasFlag (AttributeProperty.EUserData)) {
				userData = new SolveriaUserData ();
			}
		}

		/// <summary>
		/// Uses the passed user data object itself and leaves attributes null, so only user data is
		/// read or written.
		/// </summary>
		internal BuildingMaterialInfo (string id, ref SolveriaUserData userData) : base (id, AttributeType.BuildingMaterial)
		{
			this.userData = userData;
		}

		public override IJsonDeSerializable GetAttributes ()
		{
			return this.attributes;
		}

		public override SolveriaUserData GetUserData ()
		{
			return this.userData;
		}

	}

}
