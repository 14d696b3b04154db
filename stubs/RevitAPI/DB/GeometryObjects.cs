// Stand-in for Revit's element geometry (GeometryObject, GeometryElement, Solid, Face, PlanarFace,
// Options, Reference, Location*, ElementArray, APIObject): planar faces with edge loops.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class APIObject : IDisposable
    {
        public virtual bool IsReadOnly => false;
        /// <summary>
        /// Dispose does nothing here, whereas Revit's releases the native object behind the
        /// wrapper.
        /// </summary>
        public void Dispose() { }
    }

    public abstract partial class GeometryObject : APIObject
    {
    }

    public partial class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        internal readonly List<GeometryObject> objects = new List<GeometryObject>();

        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects.AddRange(objects); }

        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => objects.GetEnumerator();
    }

    public partial class Solid : GeometryObject
    {
        internal Solid(IEnumerable<Face> faces) { Faces = new FaceArray(faces); }

        public FaceArray Faces { get; }
    }

    public partial class FaceArray : APIObject, IEnumerable
    {
        private readonly List<Face> items;

        internal FaceArray(IEnumerable<Face> faces) { items = faces.ToList(); }
        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public Face get_Item(int index) => items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Face this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract partial class Face : GeometryObject
    {
        public abstract XYZ ComputeNormal(UV point);
        public abstract IList<CurveLoop> GetEdgesAsCurveLoops();
        public abstract double Area { get; }
        public Reference Reference { get; internal set; }
    }

    /// <summary>A flat face given by its outer loop and holes; outer counterclockwise about the normal, holes clockwise.</summary>
    public partial class PlanarFace : Face
    {
        private readonly List<List<XYZ>> loops;

        internal PlanarFace(XYZ normal, List<XYZ> outer, IEnumerable<List<XYZ>> holes)
        {
            FaceNormal = normal.Normalize();
            loops = new List<List<XYZ>> { Oriented(outer, true) };
            loops.AddRange(holes.Select(h => Oriented(h, false)));
            Origin = loops[0][0];
        }

        private List<XYZ> Oriented(List<XYZ> pts, bool counterclockwise)
        {
            bool ccw = PolygonMath.Newell(pts).DotProduct(FaceNormal) > 0;
            return ccw == counterclockwise ? pts.ToList() : Enumerable.Reverse(pts).ToList();
        }

        public XYZ Origin { get; }
        public XYZ FaceNormal { get; }

        public override XYZ ComputeNormal(UV point) => FaceNormal;
        public override IList<CurveLoop> GetEdgesAsCurveLoops() => loops.Select(PolygonMath.LoopOf).ToList();
        public override double Area => PolygonMath.ProfileArea(loops);
        internal List<List<XYZ>> Loops => loops;
    }

    public partial class Options : APIObject
    {
        public bool ComputeReferences { get; set; }
        public View View { get; set; }
    }

    /// <summary>Points at an element, or at one of its faces by a stable key.</summary>
    public partial class Reference : APIObject
    {
        public Reference(Element element) : this(element.Id, null) { }

        internal Reference(ElementId id, string faceKey)
        {
            ElementId = id;
            FaceKey = faceKey;
        }

        public ElementId ElementId { get; }
        public XYZ GlobalPoint { get; set; }
        internal string FaceKey { get; }

    }

    public partial class Location : APIObject
    {
        public virtual bool Move(XYZ translation) => false;
    }

    public partial class LocationCurve : Location
    {
        internal Element owner;
        private Curve curve;

        internal LocationCurve(Element owner, Curve curve) { this.owner = owner; this.curve = curve; }

        public Curve Curve
        {
            get => curve;
            set { Curve old = curve; owner.Document.Touch(owner, () => curve = old, true); curve = value; }
        }

        /// <summary>Walls whose location line ends at this end (0 start, 1 end) of this one.</summary>
        public ElementArray get_ElementsAtJoin(int end)
        {
            ElementArray array = new ElementArray();
            XYZ p = curve.GetEndPoint(end);
            foreach (Element e in owner.Document.AllElements)
            {
                if (e.Location is LocationCurve lc && e is Wall && (lc.curve.GetEndPoint(0).IsAlmostEqualTo(p, 1e-6) || lc.curve.GetEndPoint(1).IsAlmostEqualTo(p, 1e-6)))
                {
                    array.Append(e);
                }
            }
            return array;
        }

        public override bool Move(XYZ translation)
        {
            Curve = curve.CreateTransformed(Transform.CreateTranslation(translation));
            return true;
        }
    }

    public partial class LocationPoint : Location
    {
        internal Element owner;
        private XYZ point;

        internal LocationPoint(Element owner, XYZ point) { this.owner = owner; this.point = point; }

        public XYZ Point
        {
            get => point;
            set { XYZ old = point; owner.Document.Touch(owner, () => point = old, true); point = value; }
        }

        public double Rotation { get; internal set; }

        public override bool Move(XYZ translation)
        {
            Point = point + translation;
            return true;
        }
    }

    public partial class ElementArray : APIObject, IEnumerable
    {
        private readonly List<Element> items = new List<Element>();

        public int Size => items.Count;
        public bool IsEmpty => items.Count == 0;
        public void Append(Element element) => items.Add(element);
        public Element get_Item(int index) => items[index];
        [System.Runtime.CompilerServices.IndexerName("Items")]
        public Element this[int index] => items[index];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public static partial class HostObjectUtils
    {
        /// <summary>The side face of a host on the given side (walls and face walls have one on each side).</summary>
        public static IList<Reference> GetSideFaces(HostObject hostObject, ShellLayerType sideType)
        {
            if (hostObject == null)
            {
                throw new Exceptions.ArgumentNullException("hostObject");
            }
            string key = sideType == ShellLayerType.Exterior ? "exterior" : "interior";
            return hostObject.FaceByKey(key) == null ? new List<Reference>() : new List<Reference> { new Reference(hostObject.Id, key) };
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ArgumentNullException : System.ArgumentNullException
    {
        public ArgumentNullException(string paramName) : base(paramName) { }
    }
}

namespace Autodesk.Revit.DB.IFC
{
    public static partial class ExporterIFCUtils
    {
        /// <summary>
        /// Groups loops lying in one plane: each outer loop comes first in its group, followed by the
        /// loops directly inside it. Loops inside a hole start groups of their own.
        /// </summary>
        public static IList<IList<CurveLoop>> SortCurveLoops(IList<CurveLoop> curveLoops)
        {
            List<List<XYZ>> pts = curveLoops.Select(l => l.Vertices).ToList();
            int[] depth = PolygonMath.Depths(pts);
            List<IList<CurveLoop>> groups = new List<IList<CurveLoop>>();
            Dictionary<int, IList<CurveLoop>> byOuter = new Dictionary<int, IList<CurveLoop>>();
            for (int i = 0; i < curveLoops.Count; i++)
            {
                if (depth[i] % 2 == 0)
                {
                    byOuter[i] = new List<CurveLoop> { curveLoops[i] };
                    groups.Add(byOuter[i]);
                }
            }
            for (int i = 0; i < curveLoops.Count; i++)
            {
                if (depth[i] % 2 == 1)
                {
                    int outer = Enumerable.Range(0, curveLoops.Count)
                        .Where(j => depth[j] == depth[i] - 1 && PolygonMath.LoopInside(pts[i], pts[j]))
                        .DefaultIfEmpty(-1).First();
                    if (outer >= 0)
                    {
                        byOuter[outer].Add(curveLoops[i]);
                    }
                }
            }
            return groups;
        }
    }
}
