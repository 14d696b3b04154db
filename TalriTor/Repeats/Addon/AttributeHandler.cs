/*
 * Exposes Revit materials, families, compound host types (walls, roofs, ceilings, floors) and
 * levels to a shared attribute-handling base class: it reads their names, basic attributes and
 * stored user data, and writes user data back. The overridden entry points run their work through
 * RevitEvent, using Raise when a JObject result is needed and RaiseSync otherwise. Inside that
 * callback each one stores the UIApplication it receives in App, then calls the base
 * implementation. The Get*Handler overrides return this same instance, so the Get, List and Set
 * methods below share App and depend on it having been set first. List methods yield element ids
 * as strings, and the Get/Set methods turn info.BT_ElementId() back into an element of the
 * expected class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MelroBex.Handlers;
using MelroBex.Handlers.Attribute;
using TalriTor.Common;
using torderel.Model.Revit;
using MelroBex.UserData;

namespace TalriTor.Addon 
{
    /// <summary>
    /// Serves as the building material, object, sandwich and story handler at once, so every role
    /// reads the same App field.
    /// </summary>
    public class AttributeHandler :
		MelroBex.Handlers.Attribute.AttributeHandler,
        IBuildingMaterialHandler, IObjectHandler, ISandwichHandler, IStoryHandler
    {
        /// <summary>
        /// Stays null until a RevitEvent callback assigns it, so calling any Get, List or Set
        /// method before one of the wrapped entry points has run fails on this.App.
        /// </summary>
        private UIApplication app;
        public UIApplication App { get => app; set => app = value; }

        public AttributeHandler() { }

        public override void HandleAttribute(MelroBex.Handlers.AttributeType attributeType, string attributeId, AttributeProperty properties, out JObject aTarget)
        {            
            // The lambda's app parameter shadows the field and is copied into it. The result is
            // built in a local because C# does not let an out parameter be used inside a lambda.
            // RevitEvent.Raise hands the lambda's return value back through aTarget.
            RevitEvent.Raise((app) =>
            {
                this.App = app;
                // This initial object is only a placeholder, because the base call replaces it
                // through its out argument.
                JObject aTargetLocal = new JObject();
                base.HandleAttribute(attributeType, attributeId, properties, out aTargetLocal);
                return aTargetLocal;
            }, out aTarget);
        }

        public override void HandleAttributes(AttributeType attributeType, AttributeProperty properties, out JObject aTarget)
        {
            RevitEvent.Raise((app) =>
            {
                this.App = app;
                JObject aTargetLocal = new JObject();
                base.HandleAttributes(attributeType, properties, out aTargetLocal);
                return aTargetLocal;
            }, out aTarget);
        }

        public override void HandleSetAttribute(AttributeType type, string attributeId, JObject aData)
        {
            // No result is returned here, so the action form RaiseSync is used instead of Raise.
            RevitEvent.RaiseSync((app) =>
            {
                this.App = app;
                base.HandleSetAttribute(type, attributeId, aData);
            });
        }

        /// <summary>
        /// Get the Solveria user data for the attribute if it exists.
        /// </summary>
        public override void GetAttributeUserData(AttributeType type, string attributeId, ref MelroBex.UserData.SolveriaUserData userData)
        {
            // A ref parameter cannot be captured by a lambda either, so the value is copied into a
            // local. Whatever the base call leaves in that local is copied back to userData after
            // RaiseSync returns.
            MelroBex.UserData.SolveriaUserData input = userData;
            RevitEvent.RaiseSync((app) =>
            {
                this.App = app;
                base.GetAttributeUserData(type, attributeId, ref input);
            });
            userData = input;
        }

        /// <summary>
        /// Update the Solveria user data for the object
        /// </summary>
        public override void SetAttributeUserData(AttributeType type, string attributeId, MelroBex.UserData.SolveriaUserData userData)
        {
            RevitEvent.RaiseSync((app) =>
            {
                this.App = app;
                base.SetAttributeUserData(type, attributeId, userData);
            });
        }

        /// <summary>
        /// Returning this keeps the building material role on the same instance, so it sees the App
        /// set by the entry points. The next three overrides do the same for the other roles.
        /// </summary>
        public override IBuildingMaterialHandler GetBuildingMaterialHandler()
        { return this; }

        public override IObjectHandler GetObjectHandler()
        { return this; }

        public override ISandwichHandler GetSandwichHandler()
        { return this; }

        public override IStoryHandler GetStoryHandler()
        { return this; }

        #region IBuildingMaterialHandler Members

        /// <summary>
        /// Get some very basic information about the building material (e.g. for a simple balloon)
        /// </summary>
        public void GetBuildingMaterialInfo(ref BuildingMaterialInfo info)
        {
            // The cast gives null both when the id matches no element and when the element is not
            // a Material. Either case ends in a plain Exception.
            using (Autodesk.Revit.DB.Material material = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
            {
                if (material == null)
                    throw new Exception();

                info.Name = material.Name;

                // Both attributes and userData are optional. The caller asks for each part by
                // passing it non-null, and a null part is skipped.
                if (info.attributes != null)
                {
                    info.attributes.Manufacturer = material.BT_GetManufacturer();
                    info.attributes.Description = material.BT_GetDescription();
                }

                if (info.userData != null)
                {
                    // A storage object is created for the active document on each call, and the
                    // data read for this material is copied into info.userData.
                    UserDataStorage storage = new UserDataStorage(this.App.ActiveUIDocument.Document);

                    info.userData.Set(storage.ReadData(material));
                }
            }
        }

        /// <summary>
        /// Get a list of all building material attribute IDs.
        /// </summary>
        public IEnumerable<string> ListBuildingMaterials()
        {
            // This is an iterator, so nothing runs, not even the read of App, until the caller
            // starts enumerating. The collector is disposed when enumeration completes or the
            // enumerator is disposed.
            using (FilteredElementCollector collector = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
            {
                foreach (var x in collector
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Autodesk.Revit.DB.Material))
                    .ToElementIds()
                    .Where(x => x != ElementId.InvalidElementId))
                {
                    // Ids go out as strings. Callers pass them back later and they reach the
                    // Get/Set methods as info.BT_ElementId().
                    yield return x.ToString();
                }
            }
        }

        #endregion
        #region IObjectHandler Members

        public void GetObjectInfo(ref ObjectInfo info)
        {
            using (Autodesk.Revit.DB.Family family = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Family)
            {
                if (family == null)
                    throw new Exception();

                info.Name = family.Name;

                if (info.attributes != null)
                {
                    // The category is compared by integer id. For example, a family in the Doors
                    // category gives ObjectType.Door. Any category other than doors or windows
                    // falls through to Generic.
                    if (family.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Doors) // Door
                        info.attributes.ObjectType = ObjectType.Door;
                    else if (family.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Windows) // Window
                        info.attributes.ObjectType = ObjectType.Window;
                    else
                        info.attributes.ObjectType = ObjectType.Generic;
                }

                if (info.userData != null)
                {
                    UserDataStorage storage = new UserDataStorage(this.App.ActiveUIDocument.Document);
                    // Object user data is read from the Family element itself, not from its types
                    // or instances.
                    info.userData.Set(storage.ReadData(family));
                }
            }
        }

        public IEnumerable<string> ListObjects()
        {
            using (FilteredElementCollector collector = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
            {
                foreach (var x in collector
                    .WhereElementIsNotElementType()
                    .OfClass(typeof(Family))
                    .ToElementIds()
                    .Where(x => x != ElementId.InvalidElementId))
                {
                    yield return x.ToString();
                }
            }
        }

        #endregion
        #region ISandwichHandler Members

        public void GetSandwichInfo(ref SandwichInfo info)
        {
            // HostObjAttributes covers the wall, roof, ceiling and floor types that ListSandwiches
            // yields. Any other element kind makes the cast null and throws.
            using (Autodesk.Revit.DB.HostObjAttributes sandwich = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.HostObjAttributes)
            {
                if (sandwich == null)
                    throw new Exception();

                info.Name = sandwich.Name;

                if (info.attributes != null)
                {
                    info.attributes.Manufacturer = sandwich.BT_GetManufacturer();
                    info.attributes.Description = sandwich.BT_GetDescription();

                    // New layers are appended to any already in the list, so a pre-filled Layers
                    // list is extended, not replaced.
                    if (info.attributes.Layers == null)
                        info.attributes.Layers = new List<SandwichLayer>();

                    using (CompoundStructure cs = sandwich.GetCompoundStructure())
                    {
                        // When GetCompoundStructure returns null, no layers are added and Layers
                        // stays as it was, possibly empty.
                        if (cs != null)
                        {
                            var layers = cs.GetLayers();
                            foreach (var l in layers)
                            {
                                // Each layer's material id is stored as a string in the same form
                                // ListBuildingMaterials yields, so it can be passed back to
                                // GetBuildingMaterialInfo. The thickness comes from
                                // BT_WidthInMeters.
                                info.attributes.Layers.Add(new SandwichLayer()
                                {
                                    BuildingMaterial = l.MaterialId.ToString(),
                                    Thickness = l.BT_WidthInMeters(),
                                });
                            }
                        }
                    }
                }

                if (info.userData != null)
                {
                    UserDataStorage storage = new UserDataStorage(this.App.ActiveUIDocument.Document);
                    info.userData.Set(storage.ReadData(sandwich));
                }
            }
        }

        public IEnumerable<string> ListSandwiches()
        {
            using (FilteredElementCollector collector = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
            {
                // These four classes are element types, so this collector uses
                // WhereElementIsElementType, unlike the material and family lists, which use
                // WhereElementIsNotElementType.
                List<Type> filter = new List<Type>();
                filter.Add(typeof(WallType));
                filter.Add(typeof(RoofType));
                filter.Add(typeof(CeilingType));
                filter.Add(typeof(FloorType));

                using (ElementFilter multiClassFilter = new ElementMulticlassFilter(filter))
                {
                    foreach (var x in collector
                        .WhereElementIsElementType()
                        .WherePasses(multiClassFilter)
                        .ToElementIds()
                        .Where(x => x != ElementId.InvalidElementId))
                    {
                        yield return x.ToString();
                    }
                }
            }
        }

        #endregion

        #region Setter Members

        public void SetBuildingMaterialInfo(BuildingMaterialInfo info)
        {
            using (Autodesk.Revit.DB.Material material = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Material)
            {
                if (material == null)
                    throw new Exception();

                if (info.attributes != null)
                {
                }

                if (info.userData != null)
                {
                    // The document is fetched once here because both the storage write and the
                    // property-set import need it.
                    Document doc = this.App.ActiveUIDocument.Document;

                    UserDataStorage storage = new UserDataStorage(doc);
                    // The user data is stored as its string form first. Its property sets are
                    // imported only when at least one exists.
                    storage.WriteData(material, info.userData.ToString());

                    SolveriaPropertySets psets = info.userData.GetPropertySets();
                    if (psets != null && psets.Count() > 0)
                    {
                        using (ElementImporter ei = new ElementImporter(this.App))
                        {
                            // Materials pass true as the last argument, while SetSandwichInfo
                            // passes false for the same call.
                            ei.ImportPsetProperties(doc, material, psets, true);
                        }
                    }
                }
            }
        }

        public void SetObjectInfo(ObjectInfo info)
        {
            using (Autodesk.Revit.DB.Family family = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Family)
            {
                if (family == null)
                    throw new Exception();

                if (info.attributes != null)
                {
                }

                if (info.userData != null)
                {
                    Document doc = this.App.ActiveUIDocument.Document;

                    UserDataStorage storage = new UserDataStorage(doc);
                    // Families only get the serialized user data written. No property sets are
                    // imported for them, unlike materials and sandwiches.
                    storage.WriteData(family, info.userData.ToString());
                }
            }
        }

        public void SetSandwichInfo(SandwichInfo info)
        {
            // This looks up the same HostObjAttributes type that GetSandwichInfo reads, so data
            // written here is what ReadData returns for it later.
            using (HostObjAttributes sandwich = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as HostObjAttributes)
            {
                if (sandwich == null)
                    throw new Exception();

                if (info.attributes != null)
                {
                }

                if (info.userData != null)
                {
                    Document doc = this.App.ActiveUIDocument.Document;

                    UserDataStorage storage = new UserDataStorage(doc);
                    storage.WriteData(sandwich, info.userData.ToString());

                    SolveriaPropertySets psets = info.userData.GetPropertySets();
                    if (psets != null && psets.Count() > 0)
                    {
                        using (ElementImporter ei = new ElementImporter(this.App))
                        {
                            ei.ImportPsetProperties(doc, sandwich, psets, false);
                        }
                    }
                }
            }
        }

        #endregion
        #region IStoryHandler Members

        /// <summary>
        /// This is an explicit interface implementation, so it can only be called through an
        /// IStoryHandler reference, such as the one GetStoryHandler returns.
        /// </summary>
        void IStoryHandler.GetStoryInfo(ref StoryInfo info)
        {
            using (Autodesk.Revit.DB.Level level = this.App.ActiveUIDocument.Document.GetElement(info.BT_ElementId()) as Autodesk.Revit.DB.Level)
            {
                if (level == null)
                    throw new Exception();

                info.Name = level.Name;
                // Height comes from the BT_LevelHeight extension, while Level takes the level's
                // ProjectElevation directly.
                info.Height = level.BT_LevelHeight();
                info.Level = level.ProjectElevation;
            }
        }

        System.Collections.Generic.IEnumerable<string> IStoryHandler.ListStories()
        {
            using (FilteredElementCollector collector = new FilteredElementCollector(this.App.ActiveUIDocument.Document))
            {
                // Unlike the other lists, this one applies neither an element-type filter nor an
                // InvalidElementId check, and yields every Level the collector finds.
                foreach (var x in collector
                    .OfClass(typeof(Autodesk.Revit.DB.Level))
                    .ToElementIds())
                {
                    yield return x.ToString();
                }
            }
        }

        public void SetStoryInfo(StoryInfo info)
        {
            // Stories are read-only through this handler, so any attempt to set one throws
            // NotSupportedException.
            throw new NotSupportedException();
        }

        #endregion
    }
}
