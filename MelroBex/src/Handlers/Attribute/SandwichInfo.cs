/*
 * Models layered (sandwich) attributes. Each layer holds a thickness and a material name, and the
 * attributes keep an ordered list of layers whose thicknesses sum to the total. SandwichInfo
 * carries optional attributes and user data, chosen by property flags. Serialization extends the
 * product JSON with the derived total and an array of the layers in list order.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MelroBex.UserData;

namespace MelroBex.Handlers.Attribute {
	/// <summary>
	/// A value type, so a layer read out of Layers is a copy and changing it does not change the
	/// list entry.
	/// </summary>
	public struct SandwichLayer : IJsonSerializable {
		public double Thickness { get; set; }
		public string BuildingMaterial { get; set; }

		public void FromJson (JObject source)
		{
			JToken aValue;
			// Absent keys leave the current values unchanged.
			if (source.TryGetValue ("thickness", out aValue)) {
				this.Thickness = (double)aValue;
			}

			if (source.TryGetValue ("building_material", out aValue)) {
				this.BuildingMaterial = (string)aValue;
			}
		}

		public JObject ToJson ()
		{
			return new JObject () {
				["thickness"] = this.Thickness,
				["building_material"] = this.BuildingMaterial
			};
		}
	}

	public class SandwichAttributes : AttributeHandler.ProductAttributes {
		public double Thickness {
			// Recomputed on every read as the sum of the layer thicknesses: layers of 0.1 and 0.25
			// give 0.35, and an empty list gives 0.0.
			get {
				double aThickness = 0.0;
				foreach (var layer in this.Layers) {
					aThickness += layer.Thickness;
				}

				return aThickness;
			}
		}

		public List<SandwichLayer> Layers { get; set; }

		internal SandwichAttributes ()
		{
			// Starting with an empty list lets Thickness and ToJson run before any layer is added.
			this.Layers = new List<SandwichLayer> ();
		}

		public override void FromJson (JObject source)
		{
			base.FromJson (source);

			JToken aValue;
			if (source.TryGetValue ("layers", out aValue)) {
			}
		}

		public override JObject ToJson ()
		{
			var j = base.ToJson ();

			var aLayerData = new JArray ();
			foreach (var layer in this.Layers) {
				aLayerData.Add (layer.ToJson ());
			}

			// The total is derived from the layers at write time and stored beside them.
			j ["thickness"] = this.Thickness;
			j ["layers"] = aLayerData;

			return j;
		}

	}

	public class SandwichInfo : AttributeHandler.AttributeInfo {
		public readonly SandwichAttributes attributes;
		public readonly SolveriaUserData userData;

		internal SandwichInfo (string id, AttributeProperty properties) : base (id, AttributeType.Sandwich)
		{
			if (properties.HasFlag (AttributeProperty.EDetails)) {
				attributes = new SandwichAttributes ();
			}

			if (properties.HasFlag (AttributeProperty.EUserData)) {
				userData = new SolveriaUserData ();
			}
		}

		/// <summary>
		/// Only user data is wrapped here; attributes stay null, so GetAttributes returns null.
		/// </summary>
		internal SandwichInfo (string id, ref SolveriaUserData userData) : base (id, AttributeType.Sandwich)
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
