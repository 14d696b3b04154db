// Stand-in for Revit's Autodesk.Revit.DB.Element and ElementType: id, name, category, type,
// parameters (built-in, family and shared through bindings), extensible storage entities.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Autodesk.Revit.DB
{
    public partial class Element : IDisposable
    {
        private string name = "";
        internal ElementId categoryId = ElementId.InvalidElementId;
        internal ElementId typeId = ElementId.InvalidElementId;
        internal readonly List<Parameter> parameters = new List<Parameter>();
        internal readonly Dictionary<Guid, Entity> entities = new Dictionary<Guid, Entity>();
        internal Location location;

        protected Element() { }

        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        /// <summary>
        /// The UniqueId in this stub is built from the integer id alone, behind a fixed zero
        /// prefix, whereas Revit's UniqueId is a stored string that cannot be derived from the id.
        /// </summary>
        public string UniqueId => Id == null ? "" : string.Format("00000000-0000-0000-0000-{0:x12}", Id.IntegerValue);
        public bool IsValidObject => Document != null && Document.GetElement(Id) == this;

        public virtual string Name
        {
            get => name;
            set { string old = name; Document?.Touch(this, () => name = old); name = value; }
        }

        public Category Category => Document?.Settings.Categories.ById(categoryId);
        public virtual Location Location => location;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;

        public ElementId GetTypeId() => typeId;

        /// <summary>
        /// The stub accepts any id and returns nothing, while Revit's ChangeTypeId rejects an id
        /// that is not a valid type for the element and returns an ElementId.
        /// </summary>
        public void ChangeTypeId(ElementId typeId)
        {
            ElementId old = this.typeId;
            Document.Touch(this, () => this.typeId = old);
            this.typeId = typeId;
        }

        /// <summary>Elements deleted together with the element of this id (besides the instances of a type).</summary>
        internal virtual bool DependsOn(int id) => false;

        // ---- parameters ----

        public ParameterSet Parameters
        {
            get
            {
                ParameterSet set = new ParameterSet();
                foreach (Parameter p in parameters.ToList())
                {
                    set.Insert(p);
                }
                return set;
            }
        }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            Parameter p = parameters.FirstOrDefault(x => x.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);
            if (p == null && BuiltInStorage(parameterId, out StorageType storage, out bool readOnly))
            {
                p = new Parameter(this, new InternalDefinition(parameterId.ToString(), parameterId, storage), storage, null) { readOnly = readOnly };
                parameters.Add(p);
            }
            return p;
        }

        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(x => x.GUID == guid);

        public Parameter get_Parameter(Definition definition) => AllParameters().FirstOrDefault(x => x.Definition.Name == definition.Name);

        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(x => x.Definition.Name == name);

        public IList<Parameter> GetParameters(string name) => AllParameters().Where(x => x.Definition.Name == name).ToList();

        /// <summary>Own parameters plus those that bindings of the document add to this element's category.</summary>
        private IEnumerable<Parameter> AllParameters()
        {
            if (Document != null)
            {
                foreach (KeyValuePair<Definition, ElementBinding> binding in Document.ParameterBindings.Bindings())
                {
                    bool fits = (binding.Value is TypeBinding) == (this is ElementType) && Category != null && binding.Value.Categories.Contains(Category);
                    if (fits && !parameters.Any(x => x.Definition.Name == binding.Key.Name))
                    {
                        parameters.Add(new Parameter(this, binding.Key, binding.Key.StorageType, null));
                    }
                }
            }
            return parameters.ToList();
        }

        /// <summary>Built-in parameters an element of this kind carries (storage, read-only); computed ones override Computed.</summary>
        internal virtual bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            storage = StorageType.None;
            if (bip == BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS && !(this is ElementType))
            {
                storage = StorageType.String;
            }
            if (BuiltInTable.TryGetValue(bip, out BuiltInInfo info) && info.Owner.IsInstanceOfType(this))
            {
                storage = info.Storage;
                readOnly = info.ReadOnly;
            }
            return storage != StorageType.None;
        }

        /// <summary>The value of a read-only parameter computed from the model (areas, lengths ...), or null.</summary>
        internal virtual object Computed(BuiltInParameter bip) => null;

        internal class BuiltInInfo
        {
            public Type Owner;
            public StorageType Storage;
            public bool ReadOnly;
        }

        /// <summary>Which element classes carry which built-in parameter; extended by MoreBuiltIns.</summary>
        internal static readonly Dictionary<BuiltInParameter, BuiltInInfo> BuiltInTable = MakeBuiltInTable();

        private static Dictionary<BuiltInParameter, BuiltInInfo> MakeBuiltInTable()
        {
            Dictionary<BuiltInParameter, BuiltInInfo> t = new Dictionary<BuiltInParameter, BuiltInInfo>();
            Action<BuiltInParameter, Type, StorageType, bool> add = (b, o, s, r) => t[b] = new BuiltInInfo { Owner = o, Storage = s, ReadOnly = r };
            add(BuiltInParameter.MATERIAL_ID_PARAM, typeof(GenericForm), StorageType.ElementId, false);
            add(BuiltInParameter.HOST_AREA_COMPUTED, typeof(Element), StorageType.Double, true);
            add(BuiltInParameter.HOST_VOLUME_COMPUTED, typeof(HostObject), StorageType.Double, true);
            add(BuiltInParameter.CURVE_ELEM_LENGTH, typeof(Element), StorageType.Double, true);
            add(BuiltInParameter.WALL_USER_HEIGHT_PARAM, typeof(Wall), StorageType.Double, false);
            add(BuiltInParameter.WALL_BASE_OFFSET, typeof(Wall), StorageType.Double, false);
            add(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, typeof(ElementType), StorageType.String, false);
            add(BuiltInParameter.ALL_MODEL_DESCRIPTION, typeof(ElementType), StorageType.String, false);
            add(BuiltInParameter.ALL_MODEL_MANUFACTURER, typeof(ElementType), StorageType.String, false);
            add(BuiltInParameter.ALL_MODEL_MODEL, typeof(ElementType), StorageType.String, false);
            add(BuiltInParameter.ALL_MODEL_URL, typeof(ElementType), StorageType.String, false);
            add(BuiltInParameter.ALL_MODEL_COST, typeof(ElementType), StorageType.Double, false);
            add(BuiltInParameter.LEVEL_ELEV, typeof(Level), StorageType.Double, false);
            MoreBuiltIns(t);
            return t;
        }

        /// <summary>Other stand-in files may add built-in parameters here.</summary>
        static partial void MoreBuiltIns(Dictionary<BuiltInParameter, BuiltInInfo> table);

        // ---- geometry ----

        public GeometryElement get_Geometry(Options options) => new GeometryElement(GetGeometryObjects(options));

        internal virtual IEnumerable<GeometryObject> GetGeometryObjects(Options options) => Enumerable.Empty<GeometryObject>();

        public GeometryObject GetGeometryObjectFromReference(Reference reference) => reference?.FaceKey == null ? null : FaceByKey(reference.FaceKey);

        internal virtual Face FaceByKey(string key) => null;

        /// <summary>Volume of the element's geometry made of the material (feet³).</summary>
        public virtual double GetMaterialVolume(ElementId materialId) => 0;

        /// <summary>
        /// In this stub, material area, volume and ids are 0 or empty for every element unless a
        /// subclass overrides them, whereas Revit computes them from the element's geometry.
        /// </summary>
        public virtual double GetMaterialArea(ElementId materialId, bool usePaintMaterial) => 0;

        public virtual ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials) => new List<ElementId>();

        // ---- extensible storage ----

        public Entity GetEntity(Schema schema) => entities.TryGetValue(schema.GUID, out Entity e) ? e.Copy() : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid())
            {
                throw new Exceptions.ArgumentException("The entity is not valid.");
            }
            Guid guid = entity.Schema.GUID;
            bool had = entities.TryGetValue(guid, out Entity old);
            Document.Touch(this, () => { if (had) { entities[guid] = old; } else { entities.Remove(guid); } });
            entities[guid] = entity.Copy();
        }

        public IList<Guid> GetEntitySchemaGuids() => entities.Keys.ToList();

        // ---- change types for updater triggers ----

        public static ChangeType GetChangeTypeAny() => new ChangeType(ChangeType.Kind.Any, null);
        public static ChangeType GetChangeTypeElementAddition() => new ChangeType(ChangeType.Kind.Addition, null);
        public static ChangeType GetChangeTypeGeometry() => new ChangeType(ChangeType.Kind.Geometry, null);

        /// <summary>
        /// Dispose is empty here, so the element stays usable afterwards, unlike Revit, where the
        /// disposed object is no longer valid.
        /// </summary>
        public void Dispose() { }

        public override string ToString() => GetType().FullName;
    }

    public partial class ElementType : Element
    {
        protected ElementType() { }

        /// <summary>
        /// In this stub the family name comes from the class name, so WallType gives "Wall Type",
        /// while Revit returns the family name stored with the type.
        /// </summary>
        public virtual string FamilyName => GetType().Name.Replace("Type", " Type");
    }
}
