/*
 * Routes attribute requests by type to per-type handlers that a subclass supplies through four
 * virtual factories, which return null here. The constructor calls Init, which asks each factory
 * once and records the types whose handler is non-null; any other type throws. Reads build an info
 * object with the requested parts, let the handler fill it through a ref, optionally filter it on
 * user data, and convert it to JSON. Writes load the current info, overlay the incoming JSON and
 * store the result back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using MelroBex.UserData;

namespace MelroBex.Handlers {
	/// <summary>
	/// Results come back through out parameters; the user-data read takes a ref so the caller's
	/// object can be filled.
	/// </summary>
	public interface IAttributeHandler {
		ISet<AttributeType> GetSupportedAttributes ();

		void HandleAttributes (AttributeType attributeType, AttributeProperty properties, out JObject aTarget); 
		void HandleAttribute (AttributeType attributeType, string attributeId, AttributeProperty properties, out JObject aTarget);
		void HandleSetAttribute (AttributeType attributeType, string attributeId, JObject aData);
		void GetAttributeUserData (AttributeType attributeType, string attributeId, ref SolveriaUserData userData);
		void SetAttributeUserData (AttributeType attributeType, string attributeId, SolveriaUserData userData);
	}
}

namespace MelroBex.Handlers.Attribute {
	public class AttributeHandler : IAttributeHandler {

		private IBuildingMaterialHandler buildingMaterialHandler;
		private IObjectHandler objectHandler;
		private ISandwichHandler sandwichHandler;
		private IStoryHandler storyHandler;

		/// <summary>
		/// Subclasses choose which parts exist by returning an object or null from GetAttributes
		/// and GetUserData; ToJson and FromJson follow that choice.
		/// </summary>
		public abstract class AttributeInfo : IJsonDeSerializable {

			public string Id { get; }
			public AttributeType AttributeType { get; }

			public string Name { get; set; }
			public DateTime Modified { get; set; }

			internal AttributeInfo (string id, AttributeType type)
			{
				this.Id = id;
				this.AttributeType = type;
				this.Name = "";
			}
			/// <summary>
			/// Yields 0 when Id is not a decimal integer: "42" gives 42 and "abc" gives 0, so 0
			/// cannot be told apart from a real id of 0.
			/// </summary>
			public int GetIntId ()
			{
				if (Int32.TryParse (this.Id, out int id)) {
					return id;
				}

				return 0;
			}

			public virtual JObject ToJson ()
			{
				JObject aHeader = new Newtonsoft.Json.Linq.JObject () {
					["id"] = this.Id,
					["type"] = this.AttributeType.ToString (),
					["name"] = this.Name
				};

				// Written with DateTime.ToString, which uses the current culture's format.
				aHeader ["modified"] = this.Modified.ToString ();

				var aAttributes = this.GetAttributes ();
				var aUserData = this.GetUserData ();

				// With neither part, the result is the flat header {id, type, name, modified}.
				// Otherwise the header nests under "header", with "details" and "user_data" as
				// siblings.
				if ((aAttributes != null) || (aUserData != null)) {
					aHeader = new Newtonsoft.Json.Linq.JObject () {
						["header"] = aHeader
					};

					if (aAttributes != null) {
						aHeader ["details"] = aAttributes.ToJson ();
					}

					if (aUserData != null) {
						aHeader ["user_data"] = aUserData.ToJson ();
					}
				}

				return aHeader;
			}

			/// <summary>
			/// Accepts both shapes. Details and user data are read from the top level; the name
			/// comes from inside "header" when that key is present, or from the top level
			/// otherwise. Id, type and modified are never read back.
			/// </summary>
			public virtual void FromJson (JObject json)
			{
				var aUserData = this.GetUserData ();
				var aAttributes = this.GetAttributes ();

				if (aUserData != null) {
					if (json.ContainsKey ("user_data")) {
						// The `as` cast gives null when the value is not a JSON object, and that
						// null is passed on to FromJson.
						aUserData.FromJson (json ["user_data"] as JObject);
					}
				}

				if (aAttributes != null) {
					if (json.ContainsKey ("details")) {
						aAttributes.FromJson (json ["details"] as JObject);
					}
				}

				JToken aValue;
				if (json.TryGetValue ("header", out aValue)) {
					json = (JObject)aValue;
				}

				if (json.TryGetValue ("name", out aValue)) {
					this.Name = (string)aValue;
				}
			}

			public abstract IJsonDeSerializable GetAttributes ();
			public abstract SolveriaUserData GetUserData ();
		}

		/// <summary>
		/// Holds the manufacturer and description keys; subclasses call the base methods and then
		/// add their own keys.
		/// </summary>
		public class ProductAttributes : IJsonDeSerializable {
			public string Manufacturer { get; set; }
			public string Description { get; set; }

			public virtual void FromJson (JObject source)
			{
				JToken aValue;
				if (source.TryGetValue ("manufacturer", out aValue)) {
					this.Manufacturer = (string)aValue;
				}

				if (source.TryGetValue ("description", out aValue)) {
					this.Description = (string)aValue;
				}
			}

			public virtual JObject ToJson ()
			{
				return new JObject () {
					["manufacturer"] = this.Manufacturer,
					["description"] = this.Description
				};
			}
		}

		/// <summary>
		/// Init runs inside this constructor, so overridden factories run before a derived
		/// constructor's body has executed.
		/// </summary>
		public AttributeHandler ()
		{
			this.attributeTypes = new HashSet<AttributeType> ();
			this.Init ();
		}

		/// <summary>
		/// Set of served types. Dispatch checks the handler fields rather than this set.
		/// </summary>
		private HashSet<AttributeType> attributeTypes;

		private void Init ()
		{
			this.buildingMaterialHandler = GetBuildingMaterialHandler ();
			if (this.buildingMaterialHandler != null) {
				attributeTypes.Add (AttributeType.BuildingMaterial);
			}

			this.sandwichHandler = GetSandwichHandler ();
			if (this.sandwichHandler != null) {
				attributeTypes.Add (AttributeType.Sandwich);
			}

			this.objectHandler = GetObjectHandler ();
			if (this.objectHandler != null) {
				attributeTypes.Add (AttributeType.Object);
			}

			this.storyHandler = GetStoryHandler ();
			if (this.storyHandler != null) {
				attributeTypes.Add (AttributeType.Story);
			}
		}

		public ISet<AttributeType> GetSupportedAttributes ()
		{
			// The live set is returned, not a copy.
			return this.attributeTypes;
		}

		public virtual void HandleAttribute (AttributeType attributeType, string attributeId, AttributeProperty properties, out JObject aTarget)
		{
			aTarget = DoHandleAttribute (attributeType, attributeId, properties);
		}

		private JObject DoHandleAttribute (AttributeType type, string attributeId, AttributeProperty properties)
		{
			AttributeInfo aInfo;
			AttributeProperty aProperties = properties;

			// The filters need user data to decide, so EUserData is added to the parts that get
			// built. For example, EDetails|EFilterOutWithoutUserData builds both details and user
			// data, while the original flags still pick the filter below.
			if (properties.HasFlag (AttributeProperty.EFilterOutWithoutUserData) || properties.HasFlag (AttributeProperty.EFilterOutWithUserData)) {
				aProperties |= AttributeProperty.EUserData;
			}

			// A type is served only when its handler exists; every other case reaches the throw.
			if (type == AttributeType.BuildingMaterial && this.buildingMaterialHandler != null) {
				var aBuildingMaterialInfo = new BuildingMaterialInfo (attributeId, aProperties);
				this.buildingMaterialHandler.GetBuildingMaterialInfo (ref aBuildingMaterialInfo);
				aInfo = aBuildingMaterialInfo;
			} else if (type == AttributeType.Sandwich && this.sandwichHandler != null) {
				var aSandwichInfo = new SandwichInfo (attributeId, aProperties);
				this.sandwichHandler.GetSandwichInfo (ref aSandwichInfo);
				aInfo = aSandwichInfo;
			} else if (type == AttributeType.Object && this.objectHandler != null) {
				var aObjectInfo = new ObjectInfo (attributeId, aProperties);
				this.objectHandler.GetObjectInfo (ref aObjectInfo);
				aInfo = aObjectInfo;
			} else if (type == AttributeType.Story && this.storyHandler != null) {
				var aStoryInfo = new StoryInfo (attributeId, aProperties);
				this.storyHandler.GetStoryInfo (ref aStoryInfo);
				aInfo = aStoryInfo;
			} else {
				throw new Exception ("Unsupported attribute type");
			}

			// If both filter flags are set, only the first one applies. A null return means the
			// attribute was filtered out.
			if (properties.HasFlag (AttributeProperty.EFilterOutWithoutUserData)) {
				if (aInfo.GetUserData () == null || aInfo.GetUserData ().IsDefault ()) {
					return null;
				}
			} else if (properties.HasFlag (AttributeProperty.EFilterOutWithUserData)) {
				if (aInfo.GetUserData () != null && !aInfo.GetUserData ().IsDefault ()) {
					return null;
				}
			}
			return aInfo.ToJson ();
		}

		public virtual void HandleAttributes (AttributeType attributeType, AttributeProperty properties, out JObject aTarget)
		{
			IEnumerable <string> aIds = null;
			JObject aJson = new JObject ();

			if (attributeType == AttributeType.BuildingMaterial && this.buildingMaterialHandler != null) {
				aIds = this.buildingMaterialHandler.ListBuildingMaterials();
			} else if (attributeType == AttributeType.Sandwich && this.sandwichHandler != null) {
				aIds = this.sandwichHandler.ListSandwiches();
			} else if (attributeType == AttributeType.Object && this.objectHandler != null) {
				aIds = this.objectHandler.ListObjects ();
			} else if (attributeType == AttributeType.Story && this.storyHandler != null) {
				aIds = this.storyHandler.ListStories ();
			} else {
				throw new Exception ("Unsupported attribute type: " + attributeType);
			}

			// Ids are visited in the handler's order and filtered ones are skipped. JObject.Add
			// throws if the same id appears twice.
			foreach (var aId in aIds) {
				var aInfo = DoHandleAttribute (attributeType, aId, properties);
				if (aInfo != null) {
					aJson.Add (aId, aInfo);
				}
			}

			// Filtered or empty results still produce {"attributes": {}}.
			aTarget = new JObject () {
				["attributes"] = aJson
			};
		}

		/// <summary>
		/// Only the parts whose keys appear in aData are built. The handler loads their current
		/// values, the incoming JSON overlays them, and the merged info is saved; parts that were
		/// not sent stay null.
		/// </summary>
		public virtual void HandleSetAttribute (AttributeType type, string attributeId, JObject aData)
		{
			// The default value is 0, meaning no flags are set.
			var aProperties = default (AttributeProperty);
			if (aData.ContainsKey ("details")) {
				aProperties |= AttributeProperty.EDetails;
			}
			if (aData.ContainsKey ("user_data")) {
				aProperties |= AttributeProperty.EUserData;
			}
			if (type == AttributeType.BuildingMaterial && this.buildingMaterialHandler != null) {
				var aInfo = new BuildingMaterialInfo (attributeId, aProperties);
				this.buildingMaterialHandler.GetBuildingMaterialInfo (ref aInfo);
				aInfo.FromJson (aData);

				this.buildingMaterialHandler.SetBuildingMaterialInfo (aInfo);
			} else if (type == AttributeType.Sandwich && this.sandwichHandler != null) {
				var aInfo = new SandwichInfo (attributeId, aProperties);
				this.sandwichHandler.GetSandwichInfo (ref aInfo);
				aInfo.FromJson (aData);

				this.sandwichHandler.SetSandwichInfo (aInfo);
			} else if (type == AttributeType.Object && this.objectHandler != null) {
				var aInfo = new ObjectInfo (attributeId, aProperties);
				this.objectHandler.GetObjectInfo (ref aInfo);
				aInfo.FromJson (aData);

				this.objectHandler.SetObjectInfo (aInfo);
			} else if (type == AttributeType.Story && this.storyHandler != null) {
				var aInfo = new StoryInfo (attributeId, aProperties);
				this.storyHandler.GetStoryInfo (ref aInfo);
				aInfo.FromJson (aData);

				this.storyHandler.SetStoryInfo (aInfo);
			} else {
				throw new Exception ("Unsupported attribute type");
			}
		}

		public virtual void GetAttributeUserData (AttributeType type, string attributeId, ref SolveriaUserData userData)
		{
			AttributeInfo aInfo;

			if (type == AttributeType.BuildingMaterial && this.buildingMaterialHandler != null) {
				// Each path wraps the caller's user data object, so the handler fills it in place.
				var aBuildingMaterialInfo = new BuildingMaterialInfo (attributeId, ref userData);
				this.buildingMaterialHandler.GetBuildingMaterialInfo (ref aBuildingMaterialInfo);
				aInfo = aBuildingMaterialInfo;
			} else if (type == AttributeType.Sandwich && this.sandwichHandler != null) {
				var aSandwichInfo = new SandwichInfo (attributeId, ref userData);
				this.sandwichHandler.GetSandwichInfo (ref aSandwichInfo);
				aInfo = aSandwichInfo;
			} else if (type == AttributeType.Object && this.objectHandler != null) {
				var aObjectInfo = new ObjectInfo (attributeId, ref userData);
				this.objectHandler.GetObjectInfo (ref aObjectInfo);
				aInfo = aObjectInfo;
			} else if (type == AttributeType.Story && this.storyHandler != null) {
				// StoryInfo has no user-data constructor and ignores flags, so nothing from the
				// caller is wrapped here.
				var aStoryInfo = new StoryInfo (attributeId, AttributeProperty.EUserData);
				this.storyHandler.GetStoryInfo (ref aStoryInfo);
				aInfo = aStoryInfo;
			} else {
				throw new Exception ("Unsupported attribute type");
			}

			// StoryInfo carries no user data, so the caller's object is kept (empty).
			userData = aInfo.GetUserData () ?? userData;
		}

		/// <summary>
		/// Stories are not handled here, so a story request throws.
		/// </summary>
		public virtual void SetAttributeUserData (AttributeType type, string attributeId, SolveriaUserData userData)
		{
			if (type == AttributeType.BuildingMaterial && this.buildingMaterialHandler != null) {
				var aBuildingMaterialInfo = new BuildingMaterialInfo (attributeId, ref userData);
				this.buildingMaterialHandler.SetBuildingMaterialInfo (aBuildingMaterialInfo);
			} else if (type == AttributeType.Sandwich && this.sandwichHandler != null) {
				var aSandwichInfo = new SandwichInfo (attributeId, ref userData);
				this.sandwichHandler.SetSandwichInfo (aSandwichInfo);
			} else if (type == AttributeType.Object && this.objectHandler != null) {
				var aObjectInfo = new ObjectInfo (attributeId, ref userData);
				this.objectHandler.SetObjectInfo (aObjectInfo);
			} else {
				throw new Exception ("Unsupported attribute type");
			}
		}
		/// <summary>
		/// Overriding a factory to return a handler enables that type; null leaves it unsupported.
		/// </summary>
		public virtual IBuildingMaterialHandler GetBuildingMaterialHandler () { return null; }
		public virtual ISandwichHandler GetSandwichHandler () { return null; }
		public virtual IObjectHandler GetObjectHandler () { return null; }
		public virtual IStoryHandler GetStoryHandler () { return null; }
	}
}
