// Stand-in for the parts of Revit's material API the add-in (TalriTor) calls: a material's
// appearance, fill patterns, colours and thermal/structural property sets, the asset elements
// (AppearanceAssetElement, FillPatternElement, LinePatternElement, PropertySetElement) and the
// thermal and structural assets. Plain in-memory values over the stand-in's elements.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public enum MaterialAspect
    {
        Appearance = 0,
        Structural = 1,
        Thermal = 2,
    }

    public partial class Material
    {
        internal ElementId appearanceAssetId = ElementId.InvalidElementId;
        internal ElementId cutPatternId = ElementId.InvalidElementId;
        internal ElementId surfacePatternId = ElementId.InvalidElementId;
        internal ElementId thermalAssetId = ElementId.InvalidElementId;
        internal ElementId structuralAssetId = ElementId.InvalidElementId;
        internal Color cutPatternColor = new Color(0, 0, 0);
        internal Color surfacePatternColor = new Color(0, 0, 0);
        internal int transparency;

        public ElementId AppearanceAssetId
        {
            get => appearanceAssetId;
            // Any int is stored here; Revit takes only 0 to 100 and throws an
            // ArgumentOutOfRangeException for other values.
            set { ElementId old = appearanceAssetId; Document.Touch(this, () => appearanceAssetId = old); appearanceAssetId = value; }
        }

        public ElementId CutForegroundPatternId
        {
            get => cutPatternId;
            set { ElementId old = cutPatternId; Document.Touch(this, () => cutPatternId = old); cutPatternId = value; }
        }

        public ElementId SurfaceForegroundPatternId
        {
            get => surfacePatternId;
            set { ElementId old = surfacePatternId; Document.Touch(this, () => surfacePatternId = old); surfacePatternId = value; }
        }

        public Color CutForegroundPatternColor
        {
            get => cutPatternColor;
            set { Color old = cutPatternColor; Document.Touch(this, () => cutPatternColor = old); cutPatternColor = value; }
        }

        public Color SurfaceForegroundPatternColor
        {
            get => surfacePatternColor;
            set { Color old = surfacePatternColor; Document.Touch(this, () => surfacePatternColor = old); surfacePatternColor = value; }
        }

        public int Transparency
        {
            get => transparency;
            set { int old = transparency; Document.Touch(this, () => transparency = old); transparency = value; }
        }

        public ElementId ThermalAssetId => thermalAssetId;

        public void SetMaterialAspectByPropertySet(MaterialAspect aspect, ElementId propertySet)
        {
            if (!(Document.GetElement(propertySet) is PropertySetElement))
            {
                throw new Exceptions.ArgumentException("The id is not a property set element.");
            }
            ElementId oldThermal = thermalAssetId, oldStructural = structuralAssetId;
            Document.Touch(this, () => { thermalAssetId = oldThermal; structuralAssetId = oldStructural; });
            if (aspect == MaterialAspect.Thermal) thermalAssetId = propertySet;
            else if (aspect == MaterialAspect.Structural) structuralAssetId = propertySet;
        }

        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            switch (bip)
            {
                case BuiltInParameter.ALL_MODEL_DESCRIPTION:
                case BuiltInParameter.ALL_MODEL_MANUFACTURER:
                case BuiltInParameter.ALL_MODEL_MODEL:
                case BuiltInParameter.ALL_MODEL_URL:
                case BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS:
                    storage = StorageType.String;
                    return true;
                case BuiltInParameter.ALL_MODEL_COST:
                    storage = StorageType.Double;
                    return true;
            }
            return base.BuiltInStorage(bip, out storage, out readOnly);
        }
    }

    /// <summary>A rendering appearance, found by name.</summary>
    public partial class AppearanceAssetElement : Element
    {
        internal AppearanceAssetElement() { }

        public static AppearanceAssetElement GetAppearanceAssetElementByName(Document doc, string name) =>
            doc.AllElements.OfType<AppearanceAssetElement>().FirstOrDefault(a => a.Name == name);

        /// <summary>
        /// A name already in use is not checked here, so a second element of the same name is
        /// added; Revit's Create also takes the rendering asset and throws when the name is not
        /// unique.
        /// </summary>
        public static AppearanceAssetElement Create(Document document, string name)
        {
            AppearanceAssetElement a = document.AddElement(new AppearanceAssetElement());
            a.Name = name;
            return a;
        }
    }

    public partial class FillPatternElement : Element
    {
        protected FillPatternElement() { }
    }

    public partial class LinePatternElement : Element
    {
        protected LinePatternElement() { }
    }

    public enum ThermalMaterialType
    {
        Undefined = 0,
        Solid = 1,
        Liquid = 2,
        Gas = 3,
    }

    public enum StructuralBehavior
    {
        Isotropic = 0,
        Orthotropic = 1,
        TransverseIsotropic = 2,
    }

    public enum StructuralAssetClass
    {
        Undefined = 0,
        Basic = 1,
        Generic = 2,
        Metal = 3,
        Concrete = 4,
        Wood = 5,
        Liquid = 6,
        Gas = 7,
        Plastic = 8,
    }

    /// <summary>Thermal properties; values in internal units.</summary>
    public partial class ThermalAsset
    {
        public ThermalAsset(string name, ThermalMaterialType materialType) { Name = name; ThermalMaterialType = materialType; }
        public string Name { get; set; }
        public ThermalMaterialType ThermalMaterialType { get; }
        public StructuralBehavior Behavior { get; set; }
        public double ThermalConductivity { get; set; }
        public double Density { get; set; }
        public double SpecificHeat { get; set; }
        public bool TransmitsLight { get; set; }
    }

    /// <summary>Structural properties; values in internal units.</summary>
    public partial class StructuralAsset
    {
        public StructuralAsset(string name, StructuralAssetClass assetClass) { Name = name; StructuralAssetClass = assetClass; }
        public string Name { get; set; }
        public StructuralAssetClass StructuralAssetClass { get; }
        public StructuralBehavior Behavior { get; set; }
        public double Density { get; set; }
    }

    /// <summary>A thermal or structural asset stored in the document.</summary>
    public partial class PropertySetElement : Element
    {
        internal ThermalAsset thermal;
        internal StructuralAsset structural;

        internal PropertySetElement() { }

        /// <summary>
        /// Both overloads add the element without checking for a name already in use; Revit throws
        /// an ArgumentException when the asset's name is not unique in the document.
        /// </summary>
        public static PropertySetElement Create(Document document, ThermalAsset thermalAsset)
        {
            PropertySetElement p = document.AddElement(new PropertySetElement { thermal = thermalAsset });
            p.Name = thermalAsset.Name;
            return p;
        }

        public static PropertySetElement Create(Document document, StructuralAsset structuralAsset)
        {
            PropertySetElement p = document.AddElement(new PropertySetElement { structural = structuralAsset });
            p.Name = structuralAsset.Name;
            return p;
        }

        public ThermalAsset GetThermalAsset() => thermal;

        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly)
        {
            readOnly = false;
            if (bip == BuiltInParameter.PROPERTY_SET_DESCRIPTION || bip == BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE || bip == BuiltInParameter.MATERIAL_ASSET_PARAM_SOURCE_URL)
            {
                storage = StorageType.String;
                return true;
            }
            return base.BuiltInStorage(bip, out storage, out readOnly);
        }
    }
}
