/*
 * Serves attribute requests about the active Revit document: building materials, object families,
 * layered wall, roof, ceiling and floor types, and levels. Each request override hands its work to
 * RevitEvent and stores the UIApplication it receives in App before calling the base
 * implementation. The four Get*Handler overrides return this same instance. The info and list
 * methods then read App.ActiveUIDocument, so they rely on an override having set App first.
 * Getters fill names, attributes and stored user data only for the parts the caller supplies
 * non-null. Setters write the user data back and, for materials and sandwich types, import its
 * property sets as parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex.Handlers;
using MelroBex.Handlers.Attribute;
using MelroBex.UserData;
using TalriTor.Common;

using torderel.Model.Revit;

namespace TalriTor.Addon
{
	/// <summary>
	/// One object plays the base handler and all four sub-handler roles, so App is shared by every
	/// method below.
	/// </summary>
	public class AttributeHandler : MelroBex.Handlers.Attribute.AttributeHandler, IBuildingMaterialHandler, IObjectHandler, ISandwichHandler, IStoryHandler
	{

		/// <summary>
		/// Null until one of the overrides below runs its callback; each later call replaces it
		/// with the application that callback received.
		/// </summary>
		public UIApplication App { get; set; }
		public AttributeHandler(): base()
		{
		}

		//Single Attribute Request
		public override void HandleAttribute(AttributeType attributeType, string attributeId, AttributeProperty properties, out Newtonsoft.Json.Linq.JObject aTarget)
		{
			// App is assigned before the base call so that any handler method reached from it sees
			// the current application; the lambda's return value becomes aTarget.
			RevitEvent.Raise((app) =>
			{
				this.App = app;
				Newtonsoft.Json.Linq.JObject target;
				base.HandleAttribute(attributeType, attributeId, properties, out target);
				return target;
			}, out aTarget);
		}

		public override void HandleAttributes(AttributeType attributeType, AttributeProperty properties, out Newtonsoft.Json.Linq.JObject aTarget)
		{
			RevitEvent.Raise((app) =>
			{
				this.App = app;
				Newtonsoft.Json.Linq.JObject target;
				base.HandleAttributes(attributeType, properties, out target);
				return target;
			}, out aTarget);
		}

		public override void HandleSetAttribute(AttributeType type, string attributeId, Newtonsoft.Json.Linq.JObject aData)
		{
			RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.HandleSetAttribute(type, attributeId, aData);
				return;
			});
		}

		/// <summary>
		/// C# lambdas cannot capture a ref parameter, so the value is copied to a local, passed by
		/// ref inside the callback, and copied back once RaiseSync returns.
		/// </summary>
		public override void GetAttributeUserData(AttributeType type, string attributeId, ref SolveriaUserData userData)
		{
			var data = userData;
			RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.GetAttributeUserData(type, attributeId, ref data);
			});
			userData = data;
		}

		public override void SetAttributeUserData(AttributeType type, string attributeId, SolveriaUserData userData)
		{
			RevitEvent.RaiseSync((app) =>
			{
				this.App = app;
				base.SetAttributeUserData(type, attributeId, userData);
			});
		}

		public override IBuildingMaterialHandler GetBuildingMaterialHandler()
		{
			return this;
		}

		public override IObjectHandler GetObjectHandler()
		{
			return this;
		}

		public override ISandwichHandler GetSandwichHandler()
		{
			return this;
		}

		public override IStoryHandler GetStoryHandler()
		{
			return this;
		}

		#region IBuildingMaterialHandler

		/// <summary>
		/// Throws when the id does not resolve to a Material. Manufacturer and description are
		/// filled only when the caller supplied an attributes object, and stored user data only
		/// when it supplied a userData object.
		/// </summary>
		public void GetBuildingMaterialInfo(ref BuildingMaterialInfo info)
		{
			using (var material = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
			{
				if (material == null)
				{
					throw new Exception();
				}
				info.Name = material.Name;
				if (info.attributes != null)
				{
					info.attributes.Manufacturer = material.BT_GetManufacturer();
					info.attributes.Description = material.BT_GetDescription();
				}
				if (info.userData != null)
				{
					var _storage = new UserDataStorage(App.ActiveUIDocument.Document);
					info.userData.Set(_storage.ReadData(material));
				}
			}
		}

		/// <summary>
		/// This is an iterator, so the collector is built, and App read, only when the caller
		/// enumerates; the collector is disposed when enumeration finishes or stops early.
		/// </summary>
		public IEnumerable<string> ListBuildingMaterials()
		{
			using (var collector = new FilteredElementCollector(App.ActiveUIDocument.Document))
			{
				IEnumerable<ElementId> ids =
					collector.WhereElementIsNotElementType()
						.OfClass(typeof(Material))
						.ToElementIds()
						.Where(x => x != ElementId.InvalidElementId);
				foreach (var eid in ids)
				{
					yield return eid.ToString();
				}
			}
		}

		#endregion

		#region IObjectHandler

		/// <summary>
		/// Maps the family category to a door, a window, or Generic for any other category.
		/// </summary>
		public void GetObjectInfo(ref ObjectInfo info)
		{
			using (var family = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Family)
			{
				if (family == null)
				{
					throw new Exception();
				}
				info.Name = family.Name;
				if (info.attributes != null)
				{
					if (family.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Doors)
					{
						info.attributes.ObjectType = ObjectType.Door;
					}
					else if (family.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Windows)
					{
						info.attributes.ObjectType = ObjectType.Window;
					}
					else
					{
						info.attributes.ObjectType = ObjectType.Generic;
					}
				}
				if (info.userData != null)
				{
					var _storage = new UserDataStorage(App.ActiveUIDocument.Document);
					info.userData.Set(_storage.ReadData(family));
				}
			}
		}

		public IEnumerable<string> ListObjects()
		{
			using (var collector = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
			{
				// Selects non-type elements of class Family, so each yielded id can be passed back
				// to GetObjectInfo.
				var ids = collector.WhereElementIsNotElementType().OfClass(typeof(Family)).ToElementIds().Where(x => x != ElementId.InvalidElementId);
				foreach (var eid in ids)
				{
					yield return eid.ToString();
				}
			}
		}

		#endregion

		#region ISandwichHandler

		/// <summary>
		/// Throws when the id does not resolve to a HostObjAttributes type.
		/// </summary>
		public void GetSandwichInfo(ref SandwichInfo info)
		{
			using (var hostObjAttr = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as HostObjAttributes)
			{
				if (hostObjAttr == null)
				{
					throw new Exception();
				}
				info.Name = hostObjAttr.Name;
				if (info.attributes != null)
				{
					info.attributes.Manufacturer = hostObjAttr.BT_GetManufacturer();
					info.attributes.Description = hostObjAttr.BT_GetDescription();
					// Layers are appended to any list the caller already supplied; a new list is
					// created only when none was given.
					if (info.attributes.Layers == null)
					{
						info.attributes.Layers = new List<SandwichLayer>();
					}
					// GetCompoundStructure returns null for types without a layered structure, and
					// such types then keep an unchanged layer list.
					using (CompoundStructure cstr = hostObjAttr.GetCompoundStructure())
					{
						if (cstr != null)
						{
							IList<CompoundStructureLayer> layers = cstr.GetLayers();
							foreach (CompoundStructureLayer layer in layers)
							{
								// BuildingMaterial holds the material's element id string, the
								// same form ListBuildingMaterials yields, so a layer can be
								// resolved through GetBuildingMaterialInfo.
								info.attributes.Layers.Add(new SandwichLayer
								{
									BuildingMaterial = layer.MaterialId.ToString(),
									Thickness = layer.BT_WidthInMeters()
								});
							}
						}
					}
				}
				if (info.userData != null)
				{
					var _storage = new UserDataStorage(App.ActiveUIDocument.Document);
					info.userData.Set(_storage.ReadData(hostObjAttr));
				}
			}
		}

		public IEnumerable<string> ListSandwiches()
		{
			// Get Walls
			// Get Floors
			// Get Roofs
			// Get Ceilings
			using (var collector = new FilteredElementCollector(App.ActiveUIDocument.Document))
			{
				var types = new List<Type>();
				types.Add(typeof(WallType));
				types.Add(typeof(RoofType));
				types.Add(typeof(CeilingType));
				types.Add(typeof(FloorType));

				using (ElementFilter multiFilter = new ElementMulticlassFilter(types))
				{
					// Unlike the material and family lists, this one keeps element types only,
					// filtered to the four classes added above.
					IEnumerable<ElementId> ids =
						collector.WhereElementIsElementType().WherePasses(multiFilter).ToElementIds().Where(x => x != ElementId.InvalidElementId);
					foreach (var eid in ids)
					{
						yield return eid.ToString();
					}
				}
			}
		}

		#endregion

		#region Set Attributes

		/// <summary>
		/// Throws when the id is not a Material and does nothing when userData is null. Otherwise
		/// the serialized user data is stored on the element first, and property sets are imported
		/// only when there is at least one.
		/// </summary>
		public void SetBuildingMaterialInfo(BuildingMaterialInfo info)
		{
			using (var material = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
			{
				if (material == null)
				{
					throw new Exception();
				}
				else
				{
					if(info.userData != null)
					{
						Autodesk.Revit.DB.Document doc = App.ActiveUIDocument.Document;
						UserDataStorage _storage = new UserDataStorage(doc);
						_storage.WriteData(material, info.userData.ToString());
						SolveriaPropertySets psets = info.userData.GetPropertySets();
						if(psets != null && psets.Count() > 0)
						{
							using(TalriTor.Common.ElementImporter eimporter = new TalriTor.Common.ElementImporter(App))
							{
								// The last argument is true for materials and false for sandwich
								// types: it binds the properties as instance or as type parameters.
								eimporter.ImportPsetProperties(doc, material, psets, true);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// For families only the serialized user data string is written; property sets are not
		/// imported here.
		/// </summary>
		public void SetObjectInfo(ObjectInfo info)
		{
			using (var family = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Family)
			{
				if (family == null)
				{
					throw new Exception();
				}
				else
				{
					if(info.userData != null)
					{
						Autodesk.Revit.DB.Document doc = App.ActiveUIDocument.Document;
						UserDataStorage _storage = new UserDataStorage(doc);
						_storage.WriteData(family, info.userData.ToString());
					}
				}
			}
		}

		/// <summary>
		/// Same order as SetBuildingMaterialInfo: write the user data, then import any non-empty
		/// property sets, here bound as type parameters.
		/// </summary>
		public void SetSandwichInfo(SandwichInfo info)
		{
			using (var hostObj = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as HostObjAttributes)
			{
				if (hostObj == null)
				{
					throw new Exception();
				}
				else
				{
					if(info.userData != null)
					{
						Autodesk.Revit.DB.Document doc = App.ActiveUIDocument.Document;
						UserDataStorage _storage = new UserDataStorage(doc);
						_storage.WriteData(hostObj, info.userData.ToString());
						SolveriaPropertySets psets = info.userData.GetPropertySets();
						if(psets != null && psets.Count() > 0)
						{
							using(TalriTor.Common.ElementImporter eimporter = new TalriTor.Common.ElementImporter(App))
							{
								eimporter.ImportPsetProperties(doc, hostObj, psets, false);
							}
						}
					}
				}
			}
		}
    #endregion

    #region IStoryHandler

    /// <summary>
    /// This is an explicit interface implementation, so it is reachable only through an
    /// IStoryHandler reference, such as the one GetStoryHandler returns.
    /// </summary>
    void IStoryHandler.GetStoryInfo(ref StoryInfo info)
		{
			using (var level = App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Level)
			{
				if (level == null)
				{
					throw new Exception();
				}
				info.Name = level.Name;
				// Height and elevation both in metres.
				info.Height = level.BT_LevelHeight();
				// ProjectElevation is in Revit internal units (feet), so it is converted before
				// being stored.
				info.Level = Utils.ConvertToMeters(level.ProjectElevation);
			}
		}

		IEnumerable<string> IStoryHandler.ListStories()
		{
			using (var collector = new FilteredElementCollector(App.ActiveUIDocument.Document))
			{
				// Unlike the other lists, this one applies no element-type or invalid-id filter;
				// it yields the id of every element of class Level.
				IEnumerable<ElementId> ids =
					collector.OfClass(typeof(Level))
						.ToElementIds();
				foreach (var eid in ids)
				{
					yield return eid.ToString();
				}
			}
		}

		public void SetStoryInfo(StoryInfo info)
		{
			// Stories are read-only through this handler, and any attempt to set one fails with
			// this exception.
			throw new NotSupportedException();
		}

		#endregion

	}
}
