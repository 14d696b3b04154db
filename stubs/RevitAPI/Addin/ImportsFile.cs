// Stands in for what Revit keeps of the elements the catalogue imports make, stored in the stand-in file:
// a material's thermal and structural property sets (with their assets), class and pattern colours; text
// notes' text and position, images' file, the terrain's points. When a material is copied into another
// document, the appearance, fill patterns and property sets it uses come along (an element of the same
// class and name already there is used instead).
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.Model
{
    using Autodesk.Revit.DB;

    public static partial class StandInFile
    {
        static void ReadImports(Element e, JObject o)
        {
            switch (e)
            {
                case Material m:
                    m.thermalAssetId = Id(o["thermal"]);
                    m.structuralAssetId = Id(o["structural"]);
                    m.MaterialClass = (string)o["materialClass"] ?? "";
                    m.MaterialCategory = (string)o["materialCategory"] ?? "";
                    if (o["cutPatternColor"] is JArray c) m.cutPatternColor = new Color((byte)c[0], (byte)c[1], (byte)c[2]);
                    if (o["surfacePatternColor"] is JArray s) m.surfacePatternColor = new Color((byte)s[0], (byte)s[1], (byte)s[2]);
                    break;
                case PropertySetElement p:
                    if (o["thermalAsset"] is JObject t)
                    {
                        p.thermal = new ThermalAsset((string)t["name"], (ThermalMaterialType)(int)t["type"])
                        {
                            Behavior = (StructuralBehavior)(int)t["behavior"], ThermalConductivity = (double)t["conductivity"],
                            Density = (double)t["density"], SpecificHeat = (double)t["specificHeat"], TransmitsLight = (bool)t["transmitsLight"],
                        };
                    }
                    if (o["structuralAsset"] is JObject a)
                    {
                        p.structural = new StructuralAsset((string)a["name"], (StructuralAssetClass)(int)a["class"]) { Behavior = (StructuralBehavior)(int)a["behavior"], Density = (double)a["density"] };
                    }
                    break;
                case TextNote note:
                    note.Text = (string)o["text"];
                    note.Coord = o["coord"] != null ? Xyz(o["coord"]) : XYZ.Zero;
                    note.OwnerViewId = Id(o["view"]);
                    break;
                case ImageInstance i:
                    i.file = (string)o["file"];
                    i.ownerViewId = Id(o["view"]);
                    break;
                case Autodesk.Revit.DB.Architecture.TopographySurface terrain:
                    terrain.points = Points(o["points"]);
                    break;
            }
        }

        static void WriteImports(Element e, JObject o)
        {
            switch (e)
            {
                case Material m:
                    if (m.thermalAssetId.IntegerValue != -1) o["thermal"] = m.thermalAssetId.IntegerValue;
                    if (m.structuralAssetId.IntegerValue != -1) o["structural"] = m.structuralAssetId.IntegerValue;
                    if (m.MaterialClass.Length > 0) o["materialClass"] = m.MaterialClass;
                    if (m.MaterialCategory.Length > 0) o["materialCategory"] = m.MaterialCategory;
                    o["cutPatternColor"] = new JArray(m.cutPatternColor.Red, m.cutPatternColor.Green, m.cutPatternColor.Blue);
                    o["surfacePatternColor"] = new JArray(m.surfacePatternColor.Red, m.surfacePatternColor.Green, m.surfacePatternColor.Blue);
                    break;
                case PropertySetElement p:
                    if (p.thermal != null)
                    {
                        o["thermalAsset"] = new JObject
                        {
                            ["name"] = p.thermal.Name, ["type"] = (int)p.thermal.ThermalMaterialType, ["behavior"] = (int)p.thermal.Behavior,
                            ["conductivity"] = p.thermal.ThermalConductivity, ["density"] = p.thermal.Density, ["specificHeat"] = p.thermal.SpecificHeat,
                            ["transmitsLight"] = p.thermal.TransmitsLight,
                        };
                    }
                    if (p.structural != null)
                    {
                        o["structuralAsset"] = new JObject { ["name"] = p.structural.Name, ["class"] = (int)p.structural.StructuralAssetClass, ["behavior"] = (int)p.structural.Behavior, ["density"] = p.structural.Density };
                    }
                    break;
                case TextNote note:
                    o["text"] = note.Text;
                    o["coord"] = Arr(note.Coord ?? XYZ.Zero);
                    o["view"] = note.OwnerViewId?.IntegerValue ?? -1;
                    break;
                case ImageInstance i:
                    o["file"] = i.file;
                    o["view"] = i.ownerViewId?.IntegerValue ?? -1;
                    break;
                case Autodesk.Revit.DB.Architecture.TopographySurface terrain:
                    o["points"] = Arr(terrain.points);
                    break;
            }
        }
    }
}

namespace Autodesk.Revit.DB
{
    public static partial class ElementTransformUtils
    {
        /// <summary>Brings the elements a copied material uses into the destination and points the copy at them.</summary>
        static void CopyMaterialAssets(Document source, Element copy, Document destination)
        {
            if (!(copy is Material m))
            {
                return;
            }
            Func<ElementId, ElementId> bring = id =>
            {
                Element used = source.GetElement(id);
                if (used == null)
                {
                    return ElementId.InvalidElementId;
                }
                Element there = destination.AllElements.FirstOrDefault(d => d.GetType() == used.GetType() && d.Name == used.Name);
                return (there ?? destination.AddElement(Model.StandInFile.Clone(used))).Id;
            };
            m.appearanceAssetId = bring(m.appearanceAssetId);
            m.cutPatternId = bring(m.cutPatternId);
            m.surfacePatternId = bring(m.surfacePatternId);
            m.thermalAssetId = bring(m.thermalAssetId);
            m.structuralAssetId = bring(m.structuralAssetId);
        }
    }
}
