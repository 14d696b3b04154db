// Stand-in for Revit's Autodesk.Revit.Creation factories: they create the elements in the document
// (instances, model curves, groups, openings, family extrusions and model text) and so record them.
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        internal Application() { }

        public CurveArray NewCurveArray() => new CurveArray();
        public CategorySet NewCategorySet() => new CategorySet();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new TypeBinding(categorySet);
    }

    public partial class ItemFactoryBase
    {
        internal readonly Autodesk.Revit.DB.Document document;

        internal ItemFactoryBase(Autodesk.Revit.DB.Document document) { this.document = document; }

        public ModelCurve NewModelCurve(Curve geometryCurve, SketchPlane sketchPlane) => ModelCurve.Create(document, geometryCurve, sketchPlane);

        public ModelCurveArray NewModelCurveArray(CurveArray curveArray, SketchPlane sketchPlane)
        {
            ModelCurveArray array = new ModelCurveArray();
            foreach (Curve c in curveArray)
            {
                array.Append(NewModelCurve(c, sketchPlane));
            }
            return array;
        }

        public Group NewGroup(ICollection<ElementId> elementIds)
        {
            Group g = document.AddElement((Group)System.Activator.CreateInstance(typeof(Group), true));
            g.members = elementIds.ToList();
            return g;
        }
    }

    public partial class Document : ItemFactoryBase
    {
        internal Document(Autodesk.Revit.DB.Document document) : base(document) { }

        /// <summary>
        /// Each overload here ignores structuralType, while Revit uses it to set the structural
        /// usage of the new instance.
        /// </summary>
        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, StructuralType structuralType) => FamilyInstance.Create(document, location, symbol, null);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Element host, StructuralType structuralType) => FamilyInstance.Create(document, location, symbol, host);

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            FamilyInstance fi = FamilyInstance.Create(document, location, symbol, null);
            fi.LevelId = level.Id;
            return fi;
        }
    }

    public partial class FamilyItemFactory : ItemFactoryBase
    {
        internal FamilyItemFactory(Autodesk.Revit.DB.Document document) : base(document) { }

        /// <summary>
        /// This stub does not pass modelTextType on, while Revit gives the new model text that
        /// type.
        /// </summary>
        public ModelText NewModelText(string text, ModelTextType modelTextType, SketchPlane sketchPlane, XYZ position, HorizontalAlign horizontalAlign, double depth)
            => ModelText.Create(document, text, sketchPlane, position, horizontalAlign, depth);

        public Extrusion NewExtrusion(bool isSolid, CurveArrArray profile, SketchPlane sketchPlane, double end)
        {
            if (profile == null || profile.IsEmpty)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The profile is empty.");
            }
            return Extrusion.Create(document, isSolid, profile, sketchPlane, end);
        }
    }
}
