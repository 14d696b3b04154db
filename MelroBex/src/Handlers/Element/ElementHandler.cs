/*
 * Serves element requests. HandleElement and HandleElements turn query parameters into an
 * ElementProperty flag set, pick the sub-handler for the element type and reply through the
 * callback with JSON, or with a 500 error on any exception. The constructor asks the overridable
 * Get*Handler methods once for each sub-handler and records which types have one. DoHandleElement
 * builds a per-type info object holding only the requested sections, lets the sub-handler fill it,
 * and serializes the base info plus each requested section. The nested types are the shared JSON
 * pieces those info objects are made of.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MelroBex.UserData;
using Newtonsoft.Json.Linq;

namespace MelroBex.Handlers.Element
{
    public class ElementHandler : IElementHandler
    {
        /// <summary>
        /// The protected constructor limits values to the static instances below plus any subclass;
        /// StructureAttributes compares against these instances with ==.
        /// </summary>
        public class StructureType : AdvancedEnum
        {
            protected StructureType(int index, string name) : base(index, name)
            {
            }

            public static readonly StructureType Basic = new StructureType(0, "basic");
            public static readonly StructureType Composite = new StructureType(1, "composite");
            public static readonly StructureType Profile = new StructureType(2, "profile");
        }

        /// <summary>
        /// Holds one id per structure kind, but only the most recently set kind is visible: each
        /// setter switches structureType, and each getter returns null unless the current type
        /// matches its kind.
        /// </summary>
        public class StructureAttributes : IJsonSerializable
        {
            private string buildingMaterialId;
            private string compositeId;
            private string profileId;
            /// <summary>
            /// Null until a setter runs or the StructureType getter defaults it to Basic.
            /// </summary>
            private StructureType structureType;

            public string BuildingMaterialId
            {
                get
                {
                    return structureType == StructureType.Basic ? buildingMaterialId : null;
                }

                set
                {
                    // Example: set CompositeId = "c" and then BuildingMaterialId = "m";
                    // StructureType is now Basic, BuildingMaterialId gives "m" and CompositeId
                    // gives null, although its field still holds "c".
                    buildingMaterialId = value;
                    structureType = StructureType.Basic;
                }
            }

            public string CompositeId
            {
                get
                {
                    return structureType == StructureType.Composite ? compositeId : null;
                }

                set
                {
                    compositeId = value;
                    structureType = StructureType.Composite;
                }
            }

            public string ProfileId
            {
                get
                {
                    return structureType == StructureType.Profile ? profileId : null;
                }

                set
                {
                    profileId = value;
                    structureType = StructureType.Profile;
                }
            }

            public StructureType StructureType
            {
                get
                {
                    // Lazily defaults to Basic, so a fresh object with no id set serializes as
                    // basic with a null building_material.
                    if (structureType == null)
                    {
                        structureType = StructureType.Basic;
                    }

                    return structureType;
                }
            }

            public virtual JObject ToJson()
            {
                // Always writes structure_type from the type's string form, then the single id key
                // that matches the current type.
                var result = new JObject
                {
                    ["structure_type"] = StructureType.ToString()
                };

                if (StructureType == StructureType.Basic)
                {
                    result["building_material"] = BuildingMaterialId;
                }
                else if (StructureType == StructureType.Profile)
                {
                    // Profile ids are nested as an object with an id key, while basic and
                    // composite ids are written as plain values.
                    result["profile"] = new JObject
                    {
                        ["id"] = ProfileId
                    };
                }
                else if (StructureType == StructureType.Composite)
                {
                    result["composite"] = CompositeId;
                }

                return result;
            }
        }

        /// <summary>
        /// Per-layer quantities serialized as a JSON array in list order; an empty list gives an
        /// empty array.
        /// </summary>
        public class LayersQuantities : List<LayerQuantity>
        {
            public JArray ToJson()
            {
                var result = new JArray();

                if (Count > 0)
                {
                    foreach (LayerQuantity layer in this)
                    {
                        result.Add(layer.ToJson());
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Base for the quantity sections: subclasses call base.ToJson() and add their own keys, so
        /// layers appears only once at least one layer was added.
        /// </summary>
        public class LayeredQuantitiesBase : IJsonSerializable
        {
            private LayersQuantities layers;

            public LayersQuantities Layers
            {
                get
                {
                    // Created on first access, so Layers is never null and callers can Add to it
                    // directly.
                    return layers ?? (layers = new LayersQuantities());
                }
            }

            public virtual JObject ToJson()
            {
                var result = new JObject();

                if (Layers.Count > 0)
                {
                    result["layers"] = Layers.ToJson();
                }

                return result;
            }
        }

        /// <summary>
        /// A struct, so items read out of Layers are copies; changing a stored layer means writing
        /// a modified value back by index.
        /// </summary>
        public struct LayerQuantity : IJsonSerializable
        {
            public double NetVolume { get; set; }
            public double ProjectedSurface { get; set; }
            public string BuildingMaterial { get; set; }

            /// <summary>
            /// volume is always written, surface only when positive and building_material only when
            /// non-empty. Example: NetVolume 2.5, ProjectedSurface 0 and BuildingMaterial null give
            /// an object holding only volume 2.5.
            /// </summary>
            public JObject ToJson()
            {
                var result = new JObject
                {
                    ["volume"] = NetVolume
                };

                if (ProjectedSurface > 0)
                {
                    result["surface"] = ProjectedSurface;
                }

                if(!String.IsNullOrEmpty(BuildingMaterial))
                {
                    result["building_material"] = BuildingMaterial;
                }

                return result;
            }
        }

        /// <summary>
        /// Bit values 1 to 32 let flags combine with |; DoHandleElement tests each with HasFlag,
        /// and the value 0 means header-only output.
        /// </summary>
        [Flags]
        public enum ElementProperty
        {
            EAttributes = 1,
            EPlacement = 2,
            EGeometry = 4,
            EQuantities = 8,
            EUserData = 16,
            EIfc = 32
        }

        /// <summary>
        /// DoHandleElement calls a section getter only when that section's flag is set, then calls
        /// ToJson on what it returns.
        /// </summary>
        internal interface IElementInfo
        {
            ElementInfo GetBaseInfo();
            IJsonSerializable GetAttributes();
            IJsonSerializable GetPlacement();
            Shape3D GetGeometry();
            IJsonSerializable GetQuantities();
            MelroBex.UserData.SolveriaUserData GetUserData();
            MelroBex.UserData.IfcProperties GetIfcProperties();
        }

        /// <summary>
        /// A struct, so GetBaseInfo hands back a copy. id, floor and type are always written,
        /// group_id only when non-empty and layer only when it has a value.
        /// </summary>
        public struct ElementInfo : IJsonSerializable
        {
            public string Id { get; internal set; }
            public ElementType ElementType { get; internal set; }
            public string GroupId { get; set; }
            public int FloorIndex { get; set; }
            public int? Layer { get; set; }

            public JObject ToJson()
            {
                var result = new JObject
                {
                    ["id"]              = Id,
                    ["floor"]           = FloorIndex,
                    ["type"]            = ElementType.ToString()
                };

                if (!string.IsNullOrEmpty(GroupId))
                {
                    result["group_id"] = GroupId;
                }

                if(Layer != null)
                {
                    result["layer"] = Layer;
                }

                return result;
            }
        }

        /// <summary>
        /// Each is set once by Init; a null field makes every dispatch branch for that type fall
        /// through to the unsupported case.
        /// </summary>
        private IWallHandler wallHandler;
        private ISlabHandler slabHandler;
        private IBeamHandler beamHandler;
        private IColumnHandler columnHandler;
        private IRoofHandler roofHandler;
        private IShellHandler shellHandler;

        /// <summary>
        /// Holds exactly the types whose handler was non-null at construction.
        /// </summary>
        private HashSet<ElementType> elementTypes;

        public ElementHandler()
        {
            elementTypes = new HashSet<ElementType>();

            // Init calls the virtual Get*Handler methods from the constructor, so a subclass
            // override runs before the subclass's own constructor body and must not rely on state
            // set there.
            Init();
        }

        private void Init()
        {
            wallHandler = GetWallHandler();
            if (wallHandler != null)
            {
                elementTypes.Add(ElementType.Wall);
            }

            slabHandler = GetSlabHandler();
            if (slabHandler != null)
            {
                elementTypes.Add(ElementType.Slab);
            }

            beamHandler = GetBeamHandler();
            if (beamHandler != null)
            {
                elementTypes.Add(ElementType.Beam);
            }

            columnHandler = GetColumnHandler();
            if (columnHandler != null)
            {
                elementTypes.Add(ElementType.Column);
            }

            roofHandler = GetRoofHandler();
            if (roofHandler != null)
            {
                elementTypes.Add(ElementType.Roof);
            }

            shellHandler = GetShellHandler();
            if (shellHandler != null)
            {
                elementTypes.Add(ElementType.Shell);
            }
        }

        public ISet<ElementType> GetSupportedElements()
        {
            // Returns the live set rather than a copy, so any change a caller makes alters what
            // this handler reports.
            return elementTypes;
        }

        public virtual void HandleElement(ElementType elementType, string elementId, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            try
            {
                // Single-element defaults: attributes and user_data on (1), the rest off (0), and
                // a zero value turns a section off. Example: a nonzero geometry and no other
                // parameters give 1|4|16 = 21, that is attributes, geometry and user data.
                ElementProperty properties =
                (Utils.GetOrDefault(parameters, "attributes", 1) != 0 ? ElementProperty.EAttributes : 0) |
                (Utils.GetOrDefault(parameters, "placement", 0) != 0 ? ElementProperty.EPlacement : 0) |
                (Utils.GetOrDefault(parameters, "geometry", 0) != 0 ? ElementProperty.EGeometry : 0) |
                (Utils.GetOrDefault(parameters, "quantities", 0) != 0 ? ElementProperty.EQuantities : 0) |
                (Utils.GetOrDefault(parameters, "user_data", 1) != 0 ? ElementProperty.EUserData : 0) |
                (Utils.GetOrDefault(parameters, "ifc", 0) != 0 ? ElementProperty.EIfc : 0);

                callback.Completed(HttpStatusCode.OK, DoHandleElement(elementType, elementId, properties));
            }
            catch (Exception e)
            {
                // Any failure, including an unsupported type, becomes a 500 reply whose body
                // carries only the exception message.
                callback.Completed(HttpStatusCode.InternalServerError, new JObject
                {
                    ["error_message"] = e.Message
                });
            }
        }

        /// <summary>
        /// Creates the info object for the type with its sections pre-built from the flags, lets
        /// the matching sub-handler fill it through ref, then serializes it. A type with no handler
        /// throws, and both callers turn that into a 500.
        /// </summary>
        protected JObject DoHandleElement(ElementType type, string id, ElementProperty properties)
        {
            IElementInfo elementInfo;
            if (type == ElementType.Wall && wallHandler != null)
            {
                WallInfo wallInfo = new WallInfo(id, properties);
                wallHandler.GetWallInfo(ref wallInfo);

                elementInfo = wallInfo;
            }
            else if (type == ElementType.Slab && slabHandler != null)
            {
                SlabInfo slabInfo = new SlabInfo(id, properties);
                slabHandler.GetSlabInfo(ref slabInfo);

                elementInfo = slabInfo;
            }
            else if (type == ElementType.Beam && beamHandler != null)
            {
                BeamInfo beamInfo = new BeamInfo(id, properties);
                beamHandler.GetBeamInfo(ref beamInfo);

                elementInfo = beamInfo;
            }
            else if (type == ElementType.Column && columnHandler != null)
            {
                ColumnInfo columnInfo = new ColumnInfo(id, properties);
                columnHandler.GetColumnInfo(ref columnInfo);

                elementInfo = columnInfo;
            }
            else if (type == ElementType.Roof && roofHandler != null)
            {
                RoofInfo roofinfo = new RoofInfo(id, properties);
                roofHandler.GetRoofInfo(ref roofinfo);

                elementInfo = roofinfo;
            }
            else if (type == ElementType.Shell && shellHandler != null)
            {
                ShellInfo shellInfo = new ShellInfo(id, properties);
                shellHandler.GetShellInfo(ref shellInfo);

                elementInfo = shellInfo;
            }
            else
            {
                throw new Exception("Unsupported element type");
            }

            // With no flags the bare base info is returned instead of a header wrapper, so the
            // response shape depends on the flags. A HandleElements call with no parameters takes
            // this path for every element.
            if (properties == 0)
            {
                return elementInfo.GetBaseInfo().ToJson();
            }

            // Keys are added in a fixed order, header first, and appear in that order in the JSON
            // output.
            JObject json = new JObject
            {
                ["header"] = elementInfo.GetBaseInfo().ToJson()
            };

            if (properties.HasFlag(ElementProperty.EAttributes))
            {
                json["attributes"] = elementInfo.GetAttributes().ToJson();
            }

            if (properties.HasFlag(ElementProperty.EPlacement))
            {
                json["placement"] = elementInfo.GetPlacement().ToJson();
            }

            if (properties.HasFlag(ElementProperty.EQuantities))
            {
                json["quantities"] = elementInfo.GetQuantities().ToJson();
            }

            if (properties.HasFlag(ElementProperty.EGeometry))
            {
                json["geometry"] = elementInfo.GetGeometry().ToJson();
            }

            if (properties.HasFlag(ElementProperty.EUserData))
            {
                json["user_data"] = elementInfo.GetUserData().ToJson();
            }

            if (properties.HasFlag(ElementProperty.EIfc))
            {
                json["ifc"] = elementInfo.GetIfcProperties().ToJson();
            }

            return json;
        }

        public virtual void HandleElements(ElementType elementType, Dictionary<string, string> parameters, HTTPJsonRequestCallback callback)
        {
            try
            {
                // Unlike HandleElement, every flag defaults to off here, so a plain list request
                // returns only base info for each element.
                ElementProperty properties =
                (Utils.GetOrDefault(parameters, "attributes", 0) != 0 ? ElementProperty.EAttributes : 0) |
                (Utils.GetOrDefault(parameters, "placement", 0) != 0 ? ElementProperty.EPlacement : 0) |
                (Utils.GetOrDefault(parameters, "geometry", 0) != 0 ? ElementProperty.EGeometry : 0) |
                (Utils.GetOrDefault(parameters, "quantities", 0) != 0 ? ElementProperty.EQuantities : 0) |
                (Utils.GetOrDefault(parameters, "user_data", 0) != 0 ? ElementProperty.EUserData : 0) |
                (Utils.GetOrDefault(parameters, "ifc", 0) != 0 ? ElementProperty.EIfc : 0);

                IEnumerable<string> ids;
                JObject elements = new JObject();

                if (elementType == ElementType.Wall && wallHandler != null)
                {
                    ids = wallHandler.ListWalls();
                }
                else if (elementType == ElementType.Slab && slabHandler != null)
                {
                    ids = slabHandler.ListSlabs();
                }
                else if (elementType == ElementType.Beam && beamHandler != null)
                {
                    ids = beamHandler.ListBeams();
                }
                else if (elementType == ElementType.Column && columnHandler != null)
                {
                    ids = columnHandler.ListColumns();
                }
                else if (elementType == ElementType.Roof && roofHandler != null)
                {
                    ids = roofHandler.ListRoofs();
                }
                else if (elementType == ElementType.Shell && shellHandler != null)
                {
                    ids = shellHandler.ListShells();
                }
                else
                {
                    throw new Exception("Unsupported element type: " + (string)elementType);
                }
                // Each id becomes a key in elements. JObject.Add throws on a repeated key, and an
                // exception from any single element aborts the whole list with a 500 reply.
                foreach (string id in ids)
                {
                    elements.Add(id, DoHandleElement(elementType, id, properties));
                }

                callback.Completed(HttpStatusCode.OK, new JObject
                {
                    ["elements"] = elements
                });
            }
            catch(Exception e)
            {
                callback.Completed(HttpStatusCode.InternalServerError, new JObject
                {
                    ["error_message"] = e.Message
                });
            }
        }

        /// <summary>
        /// Returns null, leaving walls unsupported; a subclass overrides this or a sibling method
        /// to register a sub-handler. Each is called once, from Init.
        /// </summary>
        public virtual IWallHandler GetWallHandler()
        {
            return null;
        }

        public virtual ISlabHandler GetSlabHandler()
        {
            return null;
        }

        public virtual IBeamHandler GetBeamHandler()
        {
            return null;
        }

        public virtual IColumnHandler GetColumnHandler()
        {
            return null;
        }

        public virtual IRoofHandler GetRoofHandler()
        {
            return null;
        }

        public virtual IShellHandler GetShellHandler()
        {
            return null;
        }
    }
}
