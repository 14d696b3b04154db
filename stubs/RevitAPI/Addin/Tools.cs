// Stand-in for what the add-in's project and family tools (TalriTor door orientation, layers tag,
// window sill, unit converter) read and write beyond the rest of the stand-in: the door/window height
// and sill parameters, a tag's type parameter, and their stand-in file fields: FamilyInstance
// "mirrored"; IndependentTag "tagged" "view" "head"; Dimension "references" [ids] "below" and, with
// more than two references, "segments" [below texts]; at the top of a file "units" ("Metric" |
// "Imperial") and, for a family, "familyTypes" [type names] (one symbol each when loaded).
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        static partial void MoreBuiltIns(Dictionary<BuiltInParameter, BuiltInInfo> table)
        {
            table[BuiltInParameter.CASEWORK_HEIGHT] = new BuiltInInfo { Owner = typeof(FamilySymbol), Storage = StorageType.Double };
            table[BuiltInParameter.INSTANCE_SILL_HEIGHT_PARAM] = new BuiltInInfo { Owner = typeof(FamilyInstance), Storage = StorageType.Double };
            table[BuiltInParameter.SYMBOL_ID_PARAM] = new BuiltInInfo { Owner = typeof(IndependentTag), Storage = StorageType.ElementId, ReadOnly = true };
        }
    }

    public partial class IndependentTag
    {
        /// <summary>SYMBOL_ID_PARAM: the tag's type.</summary>
        internal override object Computed(BuiltInParameter bip) => bip == BuiltInParameter.SYMBOL_ID_PARAM ? typeId : null;
    }

    public partial class Document
    {
        /// <summary>Type names of a family document; none means one type named after the family.</summary>
        internal List<string> familyTypes = new List<string>();
    }
}

namespace Autodesk.Revit.Model
{
    using Autodesk.Revit.DB;

    public static partial class StandInFile
    {
        static partial void ReadDocumentMore(Document doc, JObject o)
        {
            if (o["units"] != null) doc.units = new Units((UnitSystem)Enum.Parse(typeof(UnitSystem), (string)o["units"]));
            doc.familyTypes = Items(o, "familyTypes").Select(t => (string)t).ToList();
        }

        static partial void WriteDocumentMore(Document doc, JObject o)
        {
            if (doc.units != null) o["units"] = doc.units.UnitSystem.ToString();
            if (doc.familyTypes.Count > 0) o["familyTypes"] = new JArray(doc.familyTypes);
        }

        static void ReadTools(Document doc, Element e, JObject o)
        {
            switch (e)
            {
                case FamilyInstance fi:
                    fi.Mirrored = (bool?)o["mirrored"] ?? false;
                    break;
                case HostObjAttributes ht when ht.categoryId.IntegerValue == -1 && !(ht is WallType):
                    // Floor, roof and ceiling types keep their category, so type bindings reach them.
                    ht.categoryId = new ElementId(ht is FloorType ? BuiltInCategory.OST_Floors : ht is RoofType ? BuiltInCategory.OST_Roofs : BuiltInCategory.OST_Ceilings);
                    break;
                case IndependentTag tag:
                    tag.taggedId = Id(o["tagged"]);
                    tag.ownerViewId = Id(o["view"]);
                    tag.TagHeadPosition = o["head"] != null ? Xyz(o["head"]) : XYZ.Zero;
                    tag.TagMode = TagMode.TM_ADDBY_MULTICATEGORY;
                    if (tag.categoryId.IntegerValue == -1) tag.categoryId = new ElementId(BuiltInCategory.OST_MultiCategoryTags);
                    break;
                case Dimension dim:
                    if (dim.categoryId.IntegerValue == -1) dim.categoryId = new ElementId(BuiltInCategory.OST_Dimensions);
                    foreach (JToken r in Items(o, "references"))
                    {
                        dim.References.Append(new Reference(Id(r), null));
                    }
                    dim.Below = (string)o["below"] ?? "";
                    List<string> segments = Items(o, "segments").Select(t => (string)t).ToList();
                    for (int i = 0; dim.References.Size > 2 && i < dim.References.Size - 1; i++)
                    {
                        dim.Segments.items.Add(new DimensionSegment { Below = i < segments.Count ? segments[i] ?? "" : "" });
                    }
                    break;
            }
        }

        static void WriteTools(Element e, JObject o)
        {
            switch (e)
            {
                case FamilyInstance fi:
                    if (fi.Mirrored) o["mirrored"] = true;
                    break;
                case IndependentTag tag:
                    o["tagged"] = tag.taggedId.IntegerValue;
                    o["view"] = tag.ownerViewId.IntegerValue;
                    o["head"] = Arr(tag.TagHeadPosition ?? XYZ.Zero);
                    break;
                case Dimension dim:
                    o["references"] = new JArray(dim.References.items.Select(r => r.ElementId.IntegerValue));
                    o["below"] = dim.Below;
                    if (dim.Segments.Size > 0) o["segments"] = new JArray(dim.Segments.items.Select(s => s.Below));
                    break;
            }
        }
    }
}
