/*
 * Defines object attributes: an enumeration-like ObjectType with three fixed instances, attributes
 * that add an "object_type" key to the product JSON, and an info record holding optional
 * attributes and user data. The flag-based constructor creates only the parts that were requested.
 * The user-data constructor leaves attributes null, so the base JSON methods skip "details" for
 * such records.
 */
using System;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

using MelroBex.UserData;

namespace MelroBex.Handlers.Attribute {
	public class ObjectType : AdvancedEnum {

		public ObjectType (int index, string name)
			: base (index, name)
		{
		}

		public static readonly ObjectType Window = new ObjectType (1, "window");
		public static readonly ObjectType Door = new ObjectType (2, "door");
		public static readonly ObjectType Generic = new ObjectType (3, "generic");
	}

	public class ObjectAttributes : AttributeHandler.ProductAttributes {
		public ObjectType ObjectType {
			get;
			set;
		}

		public override void FromJson (JObject source)
		{
			base.FromJson (source);

			JToken aValue;
			// A missing key leaves ObjectType unchanged, which is null on a fresh instance.
			if (source.TryGetValue ("object_type", out aValue)) {
				// The registry is keyed by the type's full name; reading Window makes sure it is filled.
				this.ObjectType = (ObjectType)AdvancedEnum.FromName (ObjectType.Window.GetType ().FullName, (string)aValue);
			}
		}

		public override JObject ToJson ()
		{
			var aJson = base.ToJson ();
			// ToString is called on ObjectType directly, so ObjectType must be set before
			// serializing.
			aJson ["object_type"] = this.ObjectType.ToString ();
			return aJson;
		}
	}

	public class ObjectInfo : AttributeHandler.AttributeInfo {
		public readonly ObjectAttributes attributes;
		public readonly SolveriaUserData userData;

		internal ObjectInfo (string id, AttributeProperty properties) : base (id, AttributeType.Object)
		{
			// Details are built only when EDetails is requested; otherwise GetAttributes returns
			// null.
			if (properties.HasFlag (AttributeProperty.EDetails)) {
				attributes = new ObjectAttributes ();
			}

			if (properties.HasFlag (AttributeProperty.EUserData)) {
				userData = new SolveriaUserData ();
			}
		}

		/// <summary>
		/// Creates no attributes, so only user data takes part in JSON reads and writes.
		/// </summary>
		internal ObjectInfo (string id, ref SolveriaUserData userData) : base (id, AttributeType.Object)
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
