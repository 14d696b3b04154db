// Stand-in for the geometry and computed parameters of Revit's floors and roofs that the add-in's
// element requests (TalriTor Addon/Element) read: a floor or roof is its plan outline (the top
// face, "outline" in the stand-in file, "holes" optional) extruded down by its type's thickness;
// openings hosted by it cut rectangular holes (their two corner points in plan). Area, volume,
// perimeter and thickness parameters are computed from that.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Floor
    {
        internal readonly SlabShape shape = new SlabShape();
        internal override Dictionary<string, PlanarFace> Faces() => shape.Faces(this);
        internal override object Computed(BuiltInParameter bip) => shape.Computed(this, bip, BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM) ?? base.Computed(bip);
        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly) =>
            SlabShape.Storage(bip, BuiltInParameter.FLOOR_ATTR_THICKNESS_PARAM, out storage, out readOnly) || base.BuiltInStorage(bip, out storage, out readOnly);
    }

    public partial class RoofBase
    {
        internal readonly SlabShape shape = new SlabShape();
        internal override Dictionary<string, PlanarFace> Faces() => shape.Faces(this);
        internal override object Computed(BuiltInParameter bip) => shape.Computed(this, bip, BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM) ?? base.Computed(bip);
        internal override bool BuiltInStorage(BuiltInParameter bip, out StorageType storage, out bool readOnly) =>
            SlabShape.Storage(bip, BuiltInParameter.ROOF_ATTR_THICKNESS_PARAM, out storage, out readOnly) || base.BuiltInStorage(bip, out storage, out readOnly);
    }

    /// <summary>The plan outline of a floor or roof (its top face) with its holes.</summary>
    internal class SlabShape
    {
        internal List<XYZ> outline = new List<XYZ>();
        internal List<List<XYZ>> holes = new List<List<XYZ>>();

        internal static bool Storage(BuiltInParameter bip, BuiltInParameter thickness, out StorageType storage, out bool readOnly)
        {
            readOnly = true;
            storage = StorageType.Double;
            return bip == BuiltInParameter.HOST_PERIMETER_COMPUTED || bip == thickness;
        }

        internal Dictionary<string, PlanarFace> Faces(HostObject host)
        {
            if (outline.Count < 3)
            {
                return new Dictionary<string, PlanarFace>();
            }
            // Each hosted opening cuts a plain rectangle from its two corner points, set at the
            // outline's first Z, whereas a real Revit opening can have any sketched shape.
            List<List<XYZ>> cut = holes.Concat(host.Document.AllElements.OfType<Opening>().Where(o => o.hostId == host.Id).Select(o => new List<XYZ>
            {
                new XYZ(o.points[0].X, o.points[0].Y, outline[0].Z), new XYZ(o.points[1].X, o.points[0].Y, outline[0].Z),
                new XYZ(o.points[1].X, o.points[1].Y, outline[0].Z), new XYZ(o.points[0].X, o.points[1].Y, outline[0].Z),
            })).ToList();
            XYZ down = new XYZ(0, 0, -host.Thickness);
            // Only the top and bottom faces are built here, while the solid of a real Revit floor
            // or roof also has side faces.
            return new Dictionary<string, PlanarFace>
            {
                { "exterior", new PlanarFace(XYZ.BasisZ, outline, cut) },
                { "interior", new PlanarFace(XYZ.BasisZ.Negate(), outline.Select(p => p + down).ToList(), cut.Select(h => h.Select(p => p + down).ToList())) },
            };
        }

        internal object Computed(HostObject host, BuiltInParameter bip, BuiltInParameter thickness)
        {
            if (bip == thickness) return host.Thickness;
            if (bip == BuiltInParameter.HOST_PERIMETER_COMPUTED) return outline.Select((p, i) => p.DistanceTo(outline[(i + 1) % outline.Count])).Sum();
            return null;
        }
    }
}

namespace Autodesk.Revit.Model
{
    using Autodesk.Revit.DB;

    public static partial class StandInFile
    {
        private static SlabShape ShapeOf(Element e) => (e as Floor)?.shape ?? (e as RoofBase)?.shape;

        internal static void ReadSlab(Element e, JObject o)
        {
            SlabShape s = ShapeOf(e);
            if (s == null) return;
            s.outline = Points(o["outline"]);
            s.holes = Items(o, "holes").Select(Points).ToList();
        }

        internal static void WriteSlab(Element e, JObject o)
        {
            SlabShape s = ShapeOf(e);
            if (s == null) return;
            o["outline"] = Arr(s.outline);
            o["holes"] = new JArray(s.holes.Select(Arr));
        }
    }
}
