// Stand-in for Revit's families and family content: Family, FamilySymbol, FamilyInstance, the form
// elements family creation records (GenericForm, Extrusion, ModelText, SketchPlane, ModelCurve, Group).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>A loaded family: its content (the family document it was loaded from) and its symbols.</summary>
    public partial class Family : Element
    {
        internal Document content;

        protected Family() { }

        public Category FamilyCategory => Document.Settings.Categories.get_Item(content?.familyCategory ?? BuiltInCategory.OST_GenericModel);

        public ISet<ElementId> GetFamilySymbolIds() => new HashSet<ElementId>(Document.AllElements.OfType<FamilySymbol>().Where(s => s.familyId == Id).Select(s => s.Id));

        internal static Family LoadInto(Document target, string name, Document content)
        {
            Family family = target.AddElement(new Family());
            family.Name = name;
            family.SetContent(content, true);
            return family;
        }

        /// <summary>Takes the family's content; makes its symbol (named after the family) and copies the materials it uses.</summary>
        internal void SetContent(Document newContent, bool overwriteParameterValues)
        {
            Document old = content;
            Document.Touch(this, () => content = old, true);
            content = newContent;
            categoryId = new ElementId(newContent.familyCategory);
            foreach (Material m in newContent.AllElements.OfType<GenericForm>().Select(f => newContent.GetElement(f.MaterialId)).OfType<Material>())
            {
                if (!Document.AllElements.OfType<Material>().Any(x => x.Name == m.Name))
                {
                    Material copy = Document.AddElement((Material)Model.StandInFile.Clone(m));
                    copy.categoryId = new ElementId(BuiltInCategory.OST_Materials);
                }
            }
            // One symbol per type of the family file (StandInFile "familyTypes"), else one named after the family.
            foreach (string typeName in newContent.familyTypes.DefaultIfEmpty(null))
            {
                FamilySymbol symbol = Document.AllElements.OfType<FamilySymbol>().FirstOrDefault(s => s.familyId == Id && (typeName == null || s.Name == typeName));
                if (symbol == null)
                {
                    symbol = Document.AddElement(new FamilySymbol { familyId = Id });
                    symbol.Name = typeName ?? Name;
                }
                symbol.categoryId = categoryId;
                foreach (FamilyParameterDef p in newContent.familyParameters.Where(x => !x.IsInstance))
                {
                    Parameter existing = symbol.parameters.FirstOrDefault(x => x.Definition.Name == p.Name);
                    if (existing == null)
                    {
                        symbol.parameters.Add(new Parameter(symbol, new InternalDefinition(p.Name, BuiltInParameter.INVALID, p.StorageType), p.StorageType, p.Value));
                    }
                    else if (overwriteParameterValues)
                    {
                        existing.value = p.Value;
                    }
                }
            }
        }

        /// <summary>Solid forms of the content: (material name, profile area, depth).</summary>
        internal IEnumerable<Tuple<string, double, double>> Forms()
        {
            if (content == null)
            {
                yield break;
            }
            foreach (Extrusion e in content.AllElements.OfType<Extrusion>().Where(x => x.IsSolid))
            {
                yield return Tuple.Create((content.GetElement(e.MaterialId) as Material)?.Name, e.ProfileArea, Math.Abs(e.EndOffset - e.StartOffset));
            }
        }
    }

    public partial class FamilySymbol : ElementType
    {
        internal ElementId familyId = ElementId.InvalidElementId;
        internal bool active;

        internal FamilySymbol() { }

        public Family Family => Document.GetElement(familyId) as Family;
        public override string FamilyName => Family?.Name ?? "";
        public bool IsActive => active;

        public void Activate()
        {
            bool old = active;
            Document.Touch(this, () => active = old);
            active = true;
        }

        internal override bool DependsOn(int id) => familyId.IntegerValue == id;

        /// <summary>Volume of the family's solids of the material (matched by name, as loading copies materials).</summary>
        public override double GetMaterialVolume(ElementId materialId)
        {
            string name = (Document.GetElement(materialId) as Material)?.Name;
            return Family == null || name == null ? 0 : Family.Forms().Where(f => f.Item1 == name).Sum(f => f.Item2 * f.Item3);
        }
    }

    public partial class FamilyInstance : Element
    {
        internal ElementId hostId = ElementId.InvalidElementId;

        protected FamilyInstance() { }

        internal static FamilyInstance Create(Document document, XYZ location, FamilySymbol symbol, Element host)
        {
            if (!symbol.IsActive)
            {
                throw new Exceptions.ArgumentException("The symbol is not active.");
            }
            FamilyInstance fi = document.AddElement(new FamilyInstance());
            fi.typeId = symbol.Id;
            fi.categoryId = symbol.categoryId;
            fi.hostId = host?.Id ?? ElementId.InvalidElementId;
            fi.location = new LocationPoint(fi, location);
            fi.Name = symbol.Name;
            return fi;
        }

        public FamilySymbol Symbol => Document.GetElement(typeId) as FamilySymbol;
        public Element Host => Document.GetElement(hostId);
        public Structure.StructuralType StructuralType => Structure.StructuralType.NonStructural;
        internal override bool DependsOn(int id) => hostId.IntegerValue == id;

        /// <summary>HOST_AREA_COMPUTED: the profile area of the family's solids.</summary>
        internal override object Computed(BuiltInParameter bip)
        {
            if (bip == BuiltInParameter.HOST_AREA_COMPUTED)
            {
                return Symbol?.Family?.Forms().Sum(f => f.Item2) ?? 0d;
            }
            return null;
        }
    }

    public partial class SketchPlane : Element
    {
        internal Plane plane;

        protected SketchPlane() { }

        public static SketchPlane Create(Document document, Plane plane)
        {
            SketchPlane sp = document.AddElement(new SketchPlane());
            sp.plane = plane;
            return sp;
        }

        /// <summary>A horizontal plane at the level's elevation.</summary>
        public static SketchPlane Create(Document document, ElementId levelId) => Create(document, Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, ((Level)document.GetElement(levelId)).Elevation)));

        public Plane GetPlane() => plane;
    }

    /// <summary>A form of family content; the subcategory and material are what the family shows.</summary>
    public partial class GenericForm : Element
    {
        internal ElementId subcategoryId = ElementId.InvalidElementId;
        internal ElementId sketchPlaneId = ElementId.InvalidElementId;

        protected GenericForm() { }

        public Category Subcategory
        {
            get => Document.Settings.Categories.ById(subcategoryId);
            set { ElementId old = subcategoryId; Document.Touch(this, () => subcategoryId = old); subcategoryId = value?.Id ?? ElementId.InvalidElementId; }
        }

        public bool IsSolid { get; internal set; } = true;
        public bool Visible { get; set; } = true;
        public ElementId MaterialId => get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).AsElementId();
        public SketchPlane SketchPlane => Document.GetElement(sketchPlaneId) as SketchPlane;
    }

    /// <summary>A profile (outer loops and holes) swept from StartOffset to EndOffset along its sketch plane's normal.</summary>
    public partial class Extrusion : GenericForm
    {
        internal List<List<XYZ>> profile = new List<List<XYZ>>();
        private double startOffset, endOffset;

        protected Extrusion() { }

        public double StartOffset
        {
            get => startOffset;
            set { double old = startOffset; Document.Touch(this, () => startOffset = old, true); startOffset = value; }
        }

        public double EndOffset
        {
            get => endOffset;
            set { double old = endOffset; Document.Touch(this, () => endOffset = old, true); endOffset = value; }
        }

        internal double ProfileArea => PolygonMath.ProfileArea(profile);

        internal static Extrusion Create(Document document, bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            Extrusion e = document.AddElement(new Extrusion());
            e.categoryId = new ElementId(document.familyCategory);
            e.IsSolid = isSolid;
            e.sketchPlaneId = sketchPlane.Id;
            e.endOffset = end;
            foreach (CurveArray loop in profile)
            {
                e.profile.Add(loop.items.Select(c => c.GetEndPoint(0)).ToList());
            }
            return e;
        }
    }

    public partial class ModelText : GenericForm
    {
        protected ModelText() { }

        public string Text { get; set; }
        public double Depth { get; set; }
        public HorizontalAlign HorizontalAlign { get; set; }
        internal XYZ position;

        internal static ModelText Create(Document document, string text, SketchPlane sketchPlane, XYZ position, HorizontalAlign align, double depth)
        {
            ModelText t = document.AddElement(new ModelText());
            t.categoryId = new ElementId(document.familyCategory);
            t.Text = text;
            t.sketchPlaneId = sketchPlane.Id;
            t.position = position;
            t.HorizontalAlign = align;
            t.Depth = depth;
            return t;
        }
    }

    public partial class ModelTextType : ElementType
    {
        protected ModelTextType() { }
    }

    public partial class CurveElement : Element
    {
        internal Curve curve;
        internal ElementId sketchPlaneId = ElementId.InvalidElementId;

        protected CurveElement() { }

        public Curve GeometryCurve => curve;
        public SketchPlane SketchPlane => Document.GetElement(sketchPlaneId) as SketchPlane;
    }

    public partial class ModelCurve : CurveElement
    {
        protected ModelCurve() { }

        internal static ModelCurve Create(Document document, Curve curve, SketchPlane sketchPlane)
        {
            ModelCurve mc = document.AddElement(curve is Line ? new ModelLine() : new ModelCurve());
            mc.categoryId = new ElementId(BuiltInCategory.OST_Lines);
            mc.curve = curve;
            mc.sketchPlaneId = sketchPlane.Id;
            mc.location = new LocationCurve(mc, curve);
            return mc;
        }
    }

    public partial class ModelCurveArray : APIObject, IEnumerable
    {
        internal readonly List<ModelCurve> items = new List<ModelCurve>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Append(ModelCurve curve) => items.Add(curve);
        public ModelCurve get_Item(int index) => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public partial class Group : Element
    {
        internal List<ElementId> members = new List<ElementId>();

        protected Group() { }

    }
}
