// Stand-in for the views, annotation and drafting elements the add-in (TalriTor) makes and
// reads: plan views and their family types, text notes and styles, line styles (graphics styles of
// Lines subcategories), model lines, groups' types, tags, dimensions, imported images and DWGs,
// topography surfaces, and element rotation. In-memory elements of the stand-in's documents.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public enum ViewFamily
    {
        Invalid = 0,
        FloorPlan = 109,
        CeilingPlan = 110,
    }

    public partial class ViewFamilyType : ElementType
    {
        internal ViewFamily viewFamily = ViewFamily.FloorPlan;
        protected ViewFamilyType() { }
        public ViewFamily ViewFamily => viewFamily;
    }

    public partial class View
    {
        internal ElementId genLevelId = ElementId.InvalidElementId;
        internal ElementId sketchPlaneId = ElementId.InvalidElementId;
        internal readonly HashSet<int> hiddenCategories = new HashSet<int>();

        public Level GenLevel => Document.GetElement(genLevelId) as Level;

        /// <summary>The view's work plane; as in Revit, a new plan has none until one is set.</summary>
        public SketchPlane SketchPlane
        {
            get => Document.GetElement(sketchPlaneId) as SketchPlane;
            set { ElementId old = sketchPlaneId; Document.Touch(this, () => sketchPlaneId = old); sketchPlaneId = value?.Id ?? ElementId.InvalidElementId; }
        }

        public void SetCategoryHidden(ElementId categoryId, bool hide)
        {
            Document.Touch(this, () => { });
            if (hide) hiddenCategories.Add(categoryId.IntegerValue); else hiddenCategories.Remove(categoryId.IntegerValue);
        }
    }

    public partial class ViewPlan : View
    {
        internal ViewPlan() { }

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            Level level = document.GetElement(levelId) as Level ?? throw new Exceptions.ArgumentException("levelId is not a level.");
            ViewPlan v = document.AddElement(new ViewPlan());
            v.categoryId = new ElementId(BuiltInCategory.OST_Views);
            // Any element id is accepted as the view family type, and the view type below is
            // always FloorPlan. Revit instead rejects an id that is not a plan view family type,
            // and makes a floor or ceiling plan according to that type's ViewFamily.
            v.typeId = viewFamilyTypeId;
            v.genLevelId = levelId;
            v.viewType = ViewType.FloorPlan;
            v.Name = level.Name;
            return v;
        }

        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            if (bip == BuiltInParameter.PLAN_VIEW_UNDERLAY_ELEVATION)
            {
                storage = StorageType.Integer;
                return true;
            }
            return base.BuiltInStorage(bip, out storage, out readOnly);
        }
    }

    public enum ElementTypeGroup
    {
        TextNoteType = 16,
    }

    public enum HorizontalTextAlignment
    {
        Left = 0,
        Center = 1,
        Right = 2,
    }

    public partial class TextElement : Element
    {
        protected TextElement() { }
    }

    /// <summary>A text style; its look is held in the TEXT_* parameters.</summary>
    public partial class TextNoteType : ElementType
    {
        protected TextNoteType() { }

        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            switch (bip)
            {
                case BuiltInParameter.TEXT_FONT: storage = StorageType.String; return true;
                case BuiltInParameter.TEXT_SIZE:
                case BuiltInParameter.TEXT_WIDTH_SCALE:
                case BuiltInParameter.LINE_WEIGHT_NUMBER: storage = StorageType.Double; return true;
                case BuiltInParameter.LEADER_LINE_WEIGHT: storage = StorageType.ElementId; return true;
                case BuiltInParameter.TEXT_COLOR:
                case BuiltInParameter.TEXT_BACKGROUND:
                case BuiltInParameter.TEXT_ITALIC:
                case BuiltInParameter.TEXT_BOLD:
                case BuiltInParameter.TEXT_BOX_VISIBILITY:
                case BuiltInParameter.LINE_COLOR:
                case BuiltInParameter.LEADER_LINE_VISIBILITY_TUGH: storage = StorageType.Integer; return true;
            }
            return base.BuiltInStorage(bip, out storage, out readOnly);
        }
    }

    public partial class TextNote : TextElement
    {
        internal TextNote() { }

        public XYZ Coord { get; internal set; }
        public string Text { get; set; }
        public double Width { get; set; }
        public HorizontalTextAlignment HorizontalAlignment { get; set; }
        public ElementId OwnerViewId { get; internal set; }

        public static TextNote Create(Document document, ElementId viewId, XYZ position, string text, ElementId typeId)
        {
            if (!(document.GetElement(typeId) is TextNoteType))
            {
                throw new Exceptions.ArgumentException("typeId is not a text note type.");
            }
            // The view id is stored without any check here. Revit throws when the id is not a view
            // that can hold text notes.
            TextNote t = document.AddElement(new TextNote { Coord = position, Text = text, OwnerViewId = viewId });
            t.typeId = typeId;
            t.location = new LocationPoint(t, position);
            return t;
        }
    }

    public partial class Document
    {
        private readonly Dictionary<int, ElementId> defaultTypes = new Dictionary<int, ElementId>();

        public ElementId GetDefaultElementTypeId(ElementTypeGroup defaultTypeId)
        {
            if (defaultTypes.TryGetValue((int)defaultTypeId, out ElementId id) && GetElement(id) != null) return id;
            return defaultTypeId == ElementTypeGroup.TextNoteType ? AllElements.OfType<TextNoteType>().Select(t => t.Id).FirstOrDefault() ?? ElementId.InvalidElementId : ElementId.InvalidElementId;
        }

        public ElementId GetDefaultFamilyTypeId(ElementId familyCategoryId)
        {
            if (defaultTypes.TryGetValue(familyCategoryId.IntegerValue, out ElementId id) && GetElement(id) != null) return id;
            return AllElements.OfType<FamilySymbol>().Where(s => s.categoryId == familyCategoryId).Select(s => s.Id).FirstOrDefault() ?? ElementId.InvalidElementId;
        }

        public void SetDefaultFamilyTypeId(ElementId familyCategoryId, ElementId familyTypeId)
        {
            Touch(null, () => { });
            // Any pair of ids is stored without checking that the type belongs to the category.
            // Revit's SetDefaultFamilyTypeId throws when the type is not valid as a default for
            // that category.
            defaultTypes[familyCategoryId.IntegerValue] = familyTypeId;
        }

        /// <summary>Places an image (a raster import) on the view at the options' reference point.</summary>
        public bool Import(string file, ImageImportOptions options, View view, out Element element)
        {
            element = null;
            if (!File.Exists(file))
            {
                return false;
            }
            ImageInstance image = AddElement(new ImageInstance { file = file, ownerViewId = view.Id });
            image.location = new LocationPoint(image, options.RefPoint ?? XYZ.Zero);
            element = image;
            return true;
        }

        /// <summary>Imports a DWG as a CAD link type (subcategories per layer are read as the file's lines "LAYER name") with an instance on the view.</summary>
        public bool Import(string file, DWGImportOptions options, View view, out ElementId elementId)
        {
            elementId = ElementId.InvalidElementId;
            if (!File.Exists(file))
            {
                throw new Exceptions.FileNotFoundException("The file does not exist: " + file);
            }
            string name = Path.GetFileName(file);
            // Placement, Unit and ColorMode on the options are never read here. The instance
            // always goes at the origin, unscaled. Revit places and scales the import according to
            // those options.
            Category parent = Settings.Categories.AddSubcategory(Settings.Categories.get_Item(BuiltInCategory.OST_DwgLinks), name, NewId());
            foreach (string layer in File.ReadAllLines(file).Where(l => l.StartsWith("LAYER ")).Select(l => l.Substring(6).Trim()).Distinct())
            {
                Settings.Categories.AddSubcategory(parent, layer, NewId());
            }
            CADLinkType type = AddElement(new CADLinkType());
            type.categoryId = new ElementId(BuiltInCategory.OST_DwgLinks);
            type.Name = name;
            ImportInstance instance = AddElement(new ImportInstance());
            instance.typeId = type.Id;
            instance.categoryId = parent.Id;
            instance.location = new LocationPoint(instance, XYZ.Zero);
            elementId = instance.Id;
            return true;
        }
    }

    public enum ImportPlacement { Origin = 0, Centered = 1, Shared = 2 }
    public enum ImportUnit { Default = 0, Foot = 2, Millimeter = 4 }
    public enum ImportColorMode { BlackAndWhite = 0, Preserved = 1 }

    public partial class DWGImportOptions
    {
        public ImportPlacement Placement { get; set; }
        public ImportUnit Unit { get; set; }
        public ImportColorMode ColorMode { get; set; }
    }

    public partial class ImageImportOptions
    {
        public XYZ RefPoint { get; set; }
    }

    public partial class ImageInstance : Element
    {
        internal string file;
        internal ElementId ownerViewId;
        internal ImageInstance() { }

        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            if (bip == BuiltInParameter.IMPORT_EXPORT_SCALE_X || bip == BuiltInParameter.IMPORT_EXPORT_SCALE_Y)
            {
                storage = StorageType.Double;
                return true;
            }
            return base.BuiltInStorage(bip, out storage, out readOnly);
        }
    }

    public partial class CADLinkType : ElementType
    {
        internal CADLinkType() { }
    }

    public partial class ImportInstance : Element
    {
        internal ImportInstance() { }
    }

    public partial class Location
    {
        /// <summary>Turns the located element about the axis (angle in radians, counter-clockwise).</summary>
        public virtual bool Rotate(Line axis, double angle)
        {
            Transform t = Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin);
            if (this is LocationPoint lp) { lp.Point = t.OfPoint(lp.Point); lp.Rotation += angle * axis.Direction.Z; return true; }
            if (this is LocationCurve lc) { lc.Curve = lc.Curve.CreateTransformed(t); return true; }
            return false;
        }
    }

    public enum GraphicsStyleType
    {
        Projection = 1,
        Cut = 2,
    }

    /// <summary>The projection or cut style of a category (a line style for Lines subcategories).</summary>
    public partial class GraphicsStyle : Element
    {
        internal GraphicsStyle() { }
        public Category GraphicsStyleCategory { get; internal set; }
        public GraphicsStyleType GraphicsStyleType { get; internal set; }
    }

    public partial class Category
    {
        /// <summary>
        /// This stub stores any value in SetLineWeight. Revit throws for a pen number outside 1 to
        /// 16.
        /// </summary>
        internal int lineWeight = 1;

        /// <summary>Sets the pen (1-16) of the category's lines; the stand-in keeps one for projection and cut.</summary>
        public void SetLineWeight(int lineWeight, GraphicsStyleType graphicsStyleType) => this.lineWeight = lineWeight;

        public GraphicsStyle GetGraphicsStyle(GraphicsStyleType graphicsStyleType)
        {
            GraphicsStyle style = Document.AllElements.OfType<GraphicsStyle>().FirstOrDefault(g => g.GraphicsStyleCategory?.Id == Id && g.GraphicsStyleType == graphicsStyleType);
            if (style == null)
            {
                bool building = Document.building;
                Document.building = true;
                style = Document.AddElement(new GraphicsStyle { GraphicsStyleCategory = this, GraphicsStyleType = graphicsStyleType });
                style.Name = Name;
                Document.building = building;
            }
            return style;
        }
    }

    public partial class ModelLine : ModelCurve
    {
        internal ModelLine() { }
    }

    public partial class CurveElement
    {
        internal ElementId lineStyleId = ElementId.InvalidElementId;

        public Element LineStyle
        {
            get => Document.GetElement(lineStyleId);
            set { ElementId old = lineStyleId; Document.Touch(this, () => lineStyleId = old); lineStyleId = value?.Id ?? ElementId.InvalidElementId; }
        }
    }

    public partial class GroupType : ElementType
    {
        internal GroupType() { }
    }

    public partial class Group
    {
        /// <summary>The group's type, made on first use (named like the group).</summary>
        public GroupType GroupType
        {
            get
            {
                if (!(Document.GetElement(typeId) is GroupType type))
                {
                    type = Document.AddElement(new GroupType());
                    type.Name = Name.Length > 0 ? Name : "Group " + Id.IntegerValue;
                    typeId = type.Id;
                }
                return type;
            }
        }
    }

    public enum TagMode { TM_ADDBY_CATEGORY = 0, TM_ADDBY_MULTICATEGORY = 1 }
    public enum TagOrientation { Horizontal = 0, Vertical = 1 }
    public enum LeaderEndCondition { Attached = 0 }

    public partial class IndependentTag : Element
    {
        internal ElementId taggedId = ElementId.InvalidElementId;
        internal ElementId ownerViewId = ElementId.InvalidElementId;
        internal IndependentTag() { }

        public ElementId TaggedLocalElementId => taggedId;
        public ElementId OwnerViewId => ownerViewId;
        public XYZ TagHeadPosition { get; set; }
        public LeaderEndCondition LeaderEndCondition { get; set; }
        public TagMode TagMode { get; internal set; }
        public TagOrientation TagOrientation { get; set; }

        /// <summary>A tag of the element on the view, of the category's (or multi-category) default tag type.</summary>
        internal static IndependentTag Create(Document document, View view, Element element, bool addLeader, TagMode mode, TagOrientation orientation, XYZ point)
        {
            // Outside multi-category mode, every tag gets the Generic Models category and that
            // category's default type, whatever the tagged element's category. Revit tags by the
            // element's own category, for example a door gets a door tag.
            BuiltInCategory tagCategory = mode == TagMode.TM_ADDBY_MULTICATEGORY ? BuiltInCategory.OST_MultiCategoryTags : BuiltInCategory.OST_GenericModel;
            // addLeader is never read here, so no leader is made and LeaderEndCondition keeps its
            // default. Revit draws a leader when addLeader is true.
            IndependentTag tag = document.AddElement(new IndependentTag { taggedId = element.Id, ownerViewId = view.Id, TagMode = mode, TagOrientation = orientation, TagHeadPosition = point });
            tag.categoryId = new ElementId(tagCategory);
            tag.typeId = document.GetDefaultFamilyTypeId(new ElementId(tagCategory));
            tag.location = new LocationPoint(tag, point);
            return tag;
        }
    }

    public partial class ReferenceArray : APIObject, IEnumerable
    {
        internal readonly List<Reference> items = new List<Reference>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Append(Reference reference) => items.Add(reference);

        [System.Runtime.CompilerServices.IndexerName("Item")]
        public Reference this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class DimensionSegment : APIObject
    {
        public string Below { get; set; } = "";
        public double? Value { get; internal set; }
    }

    public partial class DimensionSegmentArray : APIObject, IEnumerable
    {
        internal readonly List<DimensionSegment> items = new List<DimensionSegment>();
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public DimensionSegment get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>A dimension between references; with more than two references it has one segment per gap.</summary>
    public partial class Dimension : Element
    {
        protected Dimension() { }

        public ReferenceArray References { get; } = new ReferenceArray();
        public DimensionSegmentArray Segments { get; } = new DimensionSegmentArray();
        public string Below { get; set; } = "";
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Document
    {
        public Autodesk.Revit.DB.IndependentTag NewTag(Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Element elemToTag, bool addLeader, Autodesk.Revit.DB.TagMode tagMode, Autodesk.Revit.DB.TagOrientation tagOrientation, Autodesk.Revit.DB.XYZ pnt) =>
            Autodesk.Revit.DB.IndependentTag.Create(document, view, elemToTag, addLeader, tagMode, tagOrientation, pnt);
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    /// <summary>A topography surface through the points (internal units).</summary>
    public partial class TopographySurface : Element
    {
        internal List<XYZ> points = new List<XYZ>();
        internal TopographySurface() { }

        public IList<XYZ> GetPoints() => points.ToList();

        public static TopographySurface Create(Document document, IList<XYZ> points)
        {
            if (points == null || points.Count < 3)
            {
                throw new Exceptions.ArgumentException("A topography surface needs at least three points.");
            }
            TopographySurface t = document.AddElement(new TopographySurface { points = points.ToList() });
            t.categoryId = new ElementId(BuiltInCategory.OST_Topography);
            return t;
        }
    }
}
