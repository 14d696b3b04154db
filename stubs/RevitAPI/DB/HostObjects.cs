// Stand-in for Revit's host elements: HostObject, HostObjAttributes, Wall/WallType, FaceWall, Opening,
// Level, Material, CompoundStructure. Wall side faces are built from the location line, the type's
// width, the height and the openings hosted by the wall.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class HostObject : Element
    {
        protected HostObject() { }

        /// <summary>The exterior/interior side faces (with the openings as holes) and the other faces of the body.</summary>
        internal virtual Dictionary<string, PlanarFace> Faces() => new Dictionary<string, PlanarFace>();

        internal override Face FaceByKey(string key) => Faces().TryGetValue(key, out PlanarFace f) ? f : null;

        internal override IEnumerable<GeometryObject> GetGeometryObjects(Options options)
        {
            Dictionary<string, PlanarFace> faces = Faces();
            foreach (KeyValuePair<string, PlanarFace> f in faces)
            {
                f.Value.Reference = new Reference(Id, f.Key);
            }
            return faces.Count == 0 ? Enumerable.Empty<GeometryObject>() : new GeometryObject[] { new Solid(faces.Values) };
        }

        internal double Thickness => (Document?.GetElement(typeId) as HostObjAttributes)?.Thickness ?? 0;

        internal override object Computed(BuiltInParameter bip)
        {
            PlanarFace exterior = FaceByKey("exterior") as PlanarFace;
            if (bip == BuiltInParameter.HOST_AREA_COMPUTED && exterior != null) return exterior.Area;
            if (bip == BuiltInParameter.HOST_VOLUME_COMPUTED && exterior != null) return exterior.Area * Thickness;
            return null;
        }

        public override double GetMaterialVolume(ElementId materialId)
        {
            CompoundStructure cs = (Document?.GetElement(typeId) as HostObjAttributes)?.GetCompoundStructure();
            double area = (FaceByKey("exterior") as PlanarFace)?.Area ?? 0;
            return cs == null ? 0 : cs.GetLayers().Where(l => l.MaterialId == materialId).Sum(l => l.Width) * area;
        }

        /// <summary>
        /// usePaintMaterial is ignored here: the exterior face area is returned whenever a layer of
        /// the type uses the material. In Revit a true value asks for the painted area instead.
        /// </summary>
        public override double GetMaterialArea(ElementId materialId, bool usePaintMaterial)
        {
            CompoundStructure cs = (Document?.GetElement(typeId) as HostObjAttributes)?.GetCompoundStructure();
            double area = (FaceByKey("exterior") as PlanarFace)?.Area ?? 0;
            return cs != null && cs.GetLayers().Any(l => l.MaterialId == materialId) ? area : 0;
        }

        /// <summary>
        /// returnPaintMaterials is ignored here, so the layer materials of the type always come
        /// back. In Revit, true returns only paint materials and false only non-paint ones.
        /// </summary>
        public override ICollection<ElementId> GetMaterialIds(bool returnPaintMaterials)
        {
            CompoundStructure cs = (Document?.GetElement(typeId) as HostObjAttributes)?.GetCompoundStructure();
            return cs == null ? new List<ElementId>() : cs.GetLayers().Select(l => l.MaterialId).Where(i => i != ElementId.InvalidElementId).Distinct().ToList();
        }

        /// <summary>Rectangular side faces of a box along 'start'..'end' (base at z0, height h), holes cut through both sides.</summary>
        internal static Dictionary<string, PlanarFace> BoxFaces(XYZ start, XYZ end, double z0, double h, double width, XYZ exteriorNormal, IEnumerable<double[]> holes)
        {
            XYZ d = new XYZ(end.X - start.X, end.Y - start.Y, 0).Normalize();
            XYZ a = new XYZ(start.X, start.Y, z0), b = new XYZ(end.X, end.Y, z0);
            XYZ up = new XYZ(0, 0, h);
            Func<XYZ, List<XYZ>> rect = off => new List<XYZ> { a + off, b + off, b + off + up, a + off + up };
            XYZ ext = exteriorNormal * (width / 2), inn = exteriorNormal * (-width / 2);
            Func<XYZ, IEnumerable<List<XYZ>>> cut = off => holes.Select(o => new List<XYZ>
            {
                a + off + d * o[0] + new XYZ(0, 0, o[1]), a + off + d * o[2] + new XYZ(0, 0, o[1]),
                a + off + d * o[2] + new XYZ(0, 0, o[3]), a + off + d * o[0] + new XYZ(0, 0, o[3]),
            }).ToList();
            Dictionary<string, PlanarFace> faces = new Dictionary<string, PlanarFace>
            {
                { "exterior", new PlanarFace(exteriorNormal, rect(ext), cut(ext)) },
            };
            if (width > 0)
            {
                faces["interior"] = new PlanarFace(exteriorNormal.Negate(), rect(inn), cut(inn));
                faces["start"] = new PlanarFace(d.Negate(), new List<XYZ> { a + inn, a + ext, a + ext + up, a + inn + up }, new List<XYZ>[0]);
                faces["end"] = new PlanarFace(d, new List<XYZ> { b + inn, b + ext, b + ext + up, b + inn + up }, new List<XYZ>[0]);
                faces["top"] = new PlanarFace(XYZ.BasisZ, new List<XYZ> { a + inn + up, b + inn + up, b + ext + up, a + ext + up }, new List<XYZ>[0]);
                faces["bottom"] = new PlanarFace(XYZ.BasisZ.Negate(), new List<XYZ> { a + inn, b + inn, b + ext, a + ext }, new List<XYZ>[0]);
            }
            return faces;
        }
    }

    public partial class HostObjAttributes : ElementType
    {
        internal double width;
        internal CompoundStructure structure;

        protected HostObjAttributes() { }

        internal double Thickness => structure?.GetWidth() ?? width;

        public CompoundStructure GetCompoundStructure() => structure?.Copy();

        public void SetCompoundStructure(CompoundStructure structure)
        {
            CompoundStructure old = this.structure;
            Document.Touch(this, () => this.structure = old, true);
            this.structure = structure?.Copy();
            // The elements of the type get the new structure too: their geometry changes.
            foreach (Element e in Document.AllElements.Where(x => x.typeId == Id)) Document.Touch(e, () => { }, true);
        }
    }

    public enum WallKind
    {
        Unknown = -1,
        Basic = 0,
        Curtain = 1,
    }

    public partial class WallType : HostObjAttributes
    {
        protected WallType() { }

        public double Width => Thickness;
        public WallKind Kind { get; internal set; } = WallKind.Basic;
    }

    /// <summary>A wall along its location line (centre), base at its level plus the base offset.</summary>
    public partial class Wall : HostObject
    {
        internal bool flipped;

        protected Wall() { }

        /// <summary>
        /// structural is ignored here, so the wall is never marked structural. Revit creates a
        /// structural wall when it is true.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId wallTypeId, ElementId levelId, double height, double offset, bool flip, bool structural)
        {
            Wall wall = document.AddElement(new Wall());
            wall.categoryId = new ElementId(BuiltInCategory.OST_Walls);
            wall.typeId = wallTypeId;
            wall.LevelId = levelId;
            wall.location = new LocationCurve(wall, curve);
            wall.flipped = flip;
            wall.get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).value = height;
            wall.get_Parameter(BuiltInParameter.WALL_BASE_OFFSET).value = offset;
            return wall;
        }

        public WallType WallType => Document.GetElement(typeId) as WallType;
        public double Width => Thickness;
        internal Curve LocationLine => (location as LocationCurve)?.Curve;

        /// <summary>Points to the exterior side: left of the location line's direction, or right when flipped.</summary>
        public XYZ Orientation
        {
            get
            {
                XYZ d = (LocationLine.GetEndPoint(1) - LocationLine.GetEndPoint(0)).Normalize();
                XYZ n = new XYZ(-d.Y, d.X, 0);
                return flipped ? n.Negate() : n;
            }
        }

        internal double BaseElevation => ((Document.GetElement(LevelId) as Level)?.Elevation ?? 0) + (get_Parameter(BuiltInParameter.WALL_BASE_OFFSET)?.AsDouble() ?? 0);

        internal override Dictionary<string, PlanarFace> Faces()
        {
            if (LocationLine == null)
            {
                return new Dictionary<string, PlanarFace>();
            }
            XYZ p0 = LocationLine.GetEndPoint(0), p1 = LocationLine.GetEndPoint(1);
            XYZ d = new XYZ(p1.X - p0.X, p1.Y - p0.Y, 0).Normalize();
            double z0 = BaseElevation;
            List<double[]> holes = Document.AllElements.OfType<Opening>().Where(o => o.Host?.Id == Id).Select(o =>
            {
                double s0 = (o.points[0] - p0).DotProduct(d), s1 = (o.points[1] - p0).DotProduct(d);
                return new[] { Math.Min(s0, s1), Math.Min(o.points[0].Z, o.points[1].Z) - z0, Math.Max(s0, s1), Math.Max(o.points[0].Z, o.points[1].Z) - z0 };
            }).ToList();
            return BoxFaces(p0, p1, z0, get_Parameter(BuiltInParameter.WALL_USER_HEIGHT_PARAM).AsDouble(), Width, Orientation, holes);
        }

        internal override object Computed(BuiltInParameter bip)
        {
            if (bip == BuiltInParameter.CURVE_ELEM_LENGTH) return LocationLine?.Length;
            return base.Computed(bip);
        }
    }

    /// <summary>A wall on a face: its exterior face is the given outline (counterclockwise about the exterior), holes optional.</summary>
    public partial class FaceWall : HostObject
    {
        internal List<XYZ> outline = new List<XYZ>();
        internal List<List<XYZ>> holes = new List<List<XYZ>>();

        protected FaceWall() { }

        internal override Dictionary<string, PlanarFace> Faces()
        {
            if (outline.Count < 3)
            {
                return new Dictionary<string, PlanarFace>();
            }
            XYZ n = PolygonMath.Newell(outline).Normalize();
            Dictionary<string, PlanarFace> faces = new Dictionary<string, PlanarFace> { { "exterior", new PlanarFace(n, outline, holes) } };
            XYZ back = n * -Thickness;
            if (Thickness > 0)
            {
                faces["interior"] = new PlanarFace(n.Negate(), outline.Select(p => p + back).ToList(), holes.Select(h => h.Select(p => p + back).ToList()));
            }
            return faces;
        }
    }

    /// <summary>A rectangular opening cut in its host wall between two corner points.</summary>
    public partial class Opening : Element
    {
        internal XYZ[] points = new XYZ[2];
        internal ElementId hostId = ElementId.InvalidElementId;

        protected Opening() { }

        public Element Host => Document.GetElement(hostId);
        internal override bool DependsOn(int id) => hostId.IntegerValue == id;
    }

    public partial class Level : Element
    {
        protected Level() { }

        public static Level Create(Document document, double elevation)
        {
            Level level = document.AddElement(new Level());
            level.categoryId = new ElementId(BuiltInCategory.OST_Levels);
            level.get_Parameter(BuiltInParameter.LEVEL_ELEV).value = elevation;
            return level;
        }

        public double Elevation
        {
            get => get_Parameter(BuiltInParameter.LEVEL_ELEV).AsDouble();
            set => get_Parameter(BuiltInParameter.LEVEL_ELEV).Set(value);
        }

        /// <summary>
        /// This always equals Elevation here. In Revit it is measured from the project origin,
        /// while Elevation follows the level type's elevation base, so the two can differ.
        /// </summary>
        public double ProjectElevation => Elevation;
    }

    public partial class Material : Element
    {
        internal Color color = new Color(127, 127, 127);

        protected Material() { }

        public static ElementId Create(Document document, string name)
        {
            if (document.AllElements.OfType<Material>().Any(m => m.Name == name))
            {
                throw new Exceptions.ArgumentException("The name is already in use.");
            }
            if (name.IndexOfAny("\\:{}[]|;<>?`~".ToCharArray()) >= 0)
            {
                throw new Exceptions.ArgumentException("The name cannot include prohibited characters.");
            }
            Material m = document.AddElement(new Material());
            m.categoryId = new ElementId(BuiltInCategory.OST_Materials);
            m.Name = name;
            return m.Id;
        }

        public Color Color
        {
            get => color;
            set { Color old = color; Document.Touch(this, () => color = old); color = value; }
        }

        public string MaterialClass { get; set; } = "";
        public string MaterialCategory { get; set; } = "";
    }

    public enum MaterialFunctionAssignment
    {
        None = 0,
        Structure = 1,
        Substrate = 2,
        Insulation = 3,
        Finish1 = 4,
        Finish2 = 5,
        Membrane = 100,
        StructuralDeck = 200,
    }

    public partial class CompoundStructureLayer
    {
        public CompoundStructureLayer() { }

        public CompoundStructureLayer(double width, MaterialFunctionAssignment function, ElementId materialId)
        {
            Width = width;
            Function = function;
            MaterialId = materialId;
        }

        public double Width { get; set; }
        public MaterialFunctionAssignment Function { get; set; }
        public ElementId MaterialId { get; set; } = ElementId.InvalidElementId;
        public int LayerId { get; internal set; }
    }

    public partial class CompoundStructure : APIObject
    {
        internal List<CompoundStructureLayer> layers = new List<CompoundStructureLayer>();
        internal int firstCore, lastCore;

        internal CompoundStructure() { }

        public static CompoundStructure CreateSimpleCompoundStructure(IList<CompoundStructureLayer> layers)
        {
            CompoundStructure cs = new CompoundStructure();
            cs.SetLayers(layers);
            return cs;
        }

        public IList<CompoundStructureLayer> GetLayers() => layers.Select(l => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId) { LayerId = l.LayerId }).ToList();

        public void SetLayers(IList<CompoundStructureLayer> layers)
        {
            this.layers = layers.Select((l, i) => new CompoundStructureLayer(l.Width, l.Function, l.MaterialId) { LayerId = i }).ToList();
            firstCore = 0;
            lastCore = Math.Max(0, this.layers.Count - 1);
        }

        public double GetWidth() => layers.Sum(l => l.Width);
        public void SetMaterialId(int index, ElementId materialId) => layers[index].MaterialId = materialId;
        public int GetFirstCoreLayerIndex() => firstCore;
        public int GetLastCoreLayerIndex() => lastCore;

        internal CompoundStructure Copy() => new CompoundStructure { layers = GetLayers().ToList(), firstCore = firstCore, lastCore = lastCore, wrapping = new HashSet<int>(wrapping) };
    }
}
