// The stand-in file format of the Revit API stand-in: one JSON document per project (.rvt), family
// (.rfa), project template (.rte) or family template (.rft). Lengths are in feet, Revit's inside unit.
//
// { "kind": "project" | "family", "familyCategory": "OST_GenericModel",
//   "familyParameters": [ { "name": "Area", "storage": "Double", "value": 0, "instance": false } ],
//   "subcategories": [ { "parent": "OST_GenericModel", "name": "ETICS_kotveni", "id": 900 } ],
//   "schemas": [ { "guid": "...", "name": "...", "fields": [ { "name": "Data", "type": "System.String" } ] } ],
//   "bindings": [ { "name": "...", "guid": "...", "type": "Text", "binding": "instance", "categories": ["OST_Walls"] } ],
//   "activeView": 20,
//   "elements": [ { "class": "Wall", "id": 10, "name": "...", "category": "OST_Walls", "type": 5, "level": 3,
//                   "params": { "WALL_USER_HEIGHT_PARAM": 9.84, "Some shared name": "text" },
//                   "entities": [ { "schema": "guid", "fields": { "Data": "..." } } ],
//                   ...class fields: Wall "line" [[x,y,z],[x,y,z]] "flipped"; FaceWall "outline" "holes";
//                   Opening "host" "points"; WallType "width" "layers" [{ "width", "function", "material" }];
//                   Level "elevation"; Material "color" [r,g,b]; Family "content" {a family document};
//                   FamilySymbol "family" "active"; FamilyInstance "point" "host"; View "viewType" "scale";
//                   ViewSchedule "scheduledCategory"; SketchPlane "origin" "xvec" "yvec";
//                   GenericForm "subcategory" "sketchPlane" "solid"; Extrusion "profile" "start" "end";
//                   ModelText "text" "depth" "position"; ModelCurve "curve"; Group "members" } ] }
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.Model
{
    public static partial class StandInFile
    {
        private static readonly Dictionary<string, Type> classes = typeof(Element).Assembly.GetTypes()
            .Where(t => t.Namespace != null && t.Namespace.StartsWith("Autodesk.Revit.DB") && typeof(Element).IsAssignableFrom(t) && !t.IsAbstract).ToDictionary(t => t.Name);

        public static Document Load(ApplicationServices.Application application, string path)
        {
            if (!File.Exists(path))
            {
                throw new Exceptions.FileNotFoundException("The file does not exist: " + path);
            }
            return Parse(application, File.ReadAllText(path));
        }

        public static Document Parse(ApplicationServices.Application application, string json) => ReadDocument(application, JObject.Parse(json));

        public static void Save(Document document, string path) => File.WriteAllText(path, WriteDocument(document).ToString(Formatting.Indented));

        public static string Write(Document document) => WriteDocument(document).ToString(Formatting.Indented);

        // ---- document ----

        private static Document ReadDocument(ApplicationServices.Application application, JObject o)
        {
            Document doc = new Document(application, (string)o["kind"] == "family");
            doc.building = true;
            try
            {
                if (o["familyCategory"] != null)
                {
                    doc.familyCategory = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)o["familyCategory"]);
                }
                foreach (JObject p in Items(o, "familyParameters"))
                {
                    StorageType st = (StorageType)Enum.Parse(typeof(StorageType), (string)p["storage"] ?? "Double");
                    doc.familyParameters.Add(new FamilyParameterDef { Name = (string)p["name"], StorageType = st, Value = ValueOf(p["value"], st), IsInstance = (bool?)p["instance"] ?? false });
                }
                foreach (JObject s in Items(o, "subcategories"))
                {
                    Category parent = doc.Settings.Categories.get_Item((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)s["parent"]));
                    doc.Settings.Categories.AddSubcategory(parent, (string)s["name"], (int?)s["id"] ?? 0);
                }
                foreach (JObject s in Items(o, "schemas"))
                {
                    Guid guid = Guid.Parse((string)s["guid"]);
                    if (Schema.Lookup(guid) == null)
                    {
                        SchemaBuilder b = new SchemaBuilder(guid);
                        b.SetSchemaName((string)s["name"]);
                        foreach (JObject f in Items(s, "fields"))
                        {
                            Type t = Type.GetType((string)f["type"]) ?? typeof(string);
                            if ((bool?)f["array"] == true) b.AddArrayField((string)f["name"], t); else b.AddSimpleField((string)f["name"], t);
                        }
                        b.Finish();
                    }
                }
                foreach (JObject b in Items(o, "bindings"))
                {
                    ParameterType type = (ParameterType)Enum.Parse(typeof(ParameterType), (string)b["type"] ?? "Text");
                    // A binding without a "guid" gets a fresh Guid on each load, so its
                    // definition's GUID differs between loads, unlike a shared parameter in Revit,
                    // whose GUID stays fixed.
                    ExternalDefinition def = new ExternalDefinition((string)b["name"], b["guid"] != null ? Guid.Parse((string)b["guid"]) : Guid.NewGuid(), type);
                    CategorySet cats = new CategorySet();
                    foreach (JToken c in Items(b, "categories"))
                    {
                        cats.Insert(doc.Settings.Categories.get_Item((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)c)));
                    }
                    // Every binding read from the file goes into PG_DATA, because the file keeps
                    // no parameter group; a real Revit document keeps the group each binding was
                    // inserted with.
                    doc.ParameterBindings.Insert(def, (string)b["binding"] == "type" ? (Binding)new TypeBinding(cats) : new InstanceBinding(cats), BuiltInParameterGroup.PG_DATA);
                }
                foreach (JObject e in Items(o, "elements"))
                {
                    Element element = ReadElement(doc, e);
                    doc.AddElement(element, (int?)e["id"] ?? 0);
                }
                doc.activeViewId = new ElementId((int?)o["activeView"] ?? -1);
                ReadDocumentMore(doc, o);
            }
            finally
            {
                doc.building = false;
            }
            return doc;
        }

        private static JObject WriteDocument(Document doc)
        {
            JObject o = new JObject { ["kind"] = doc.IsFamilyDocument ? "family" : "project" };
            if (doc.IsFamilyDocument)
            {
                o["familyCategory"] = doc.familyCategory.ToString();
                o["familyParameters"] = new JArray(doc.familyParameters.Select(p => new JObject { ["name"] = p.Name, ["storage"] = p.StorageType.ToString(), ["value"] = Token(p.Value), ["instance"] = p.IsInstance }));
            }
            o["subcategories"] = new JArray(doc.Settings.Categories.Created.SelectMany(c => c.SubCategories.map.Values)
                .Select(s => new JObject { ["parent"] = ((BuiltInCategory)s.Parent.Id.IntegerValue).ToString(), ["name"] = s.Name, ["id"] = s.Id.IntegerValue }));
            IEnumerable<Guid> used = doc.AllElements.SelectMany(e => e.entities.Keys).Distinct();
            o["schemas"] = new JArray(used.Select(Schema.Lookup).Where(s => s != null).Select(s => new JObject
            {
                ["guid"] = s.GUID.ToString(),
                ["name"] = s.SchemaName,
                ["fields"] = new JArray(s.fields.Select(f => new JObject { ["name"] = f.FieldName, ["type"] = f.ValueType.FullName, ["array"] = f.ContainerType != null })),
            }));
            o["bindings"] = new JArray(doc.ParameterBindings.Bindings().Select(b => new JObject
            {
                ["name"] = b.Key.Name,
                ["guid"] = (b.Key as ExternalDefinition)?.GUID.ToString(),
                ["type"] = b.Key.ParameterType.ToString(),
                ["binding"] = b.Value is TypeBinding ? "type" : "instance",
                ["categories"] = new JArray(b.Value.Categories.Cast<Category>().Select(c => ((BuiltInCategory)c.Id.IntegerValue).ToString())),
            }));
            o["activeView"] = doc.activeViewId.IntegerValue;
            o["elements"] = new JArray(doc.AllElements.Select(WriteElement));
            WriteDocumentMore(doc, o);
            return o;
        }

        // ---- elements ----

        private static Element ReadElement(Document doc, JObject o)
        {
            bool building = doc.building;
            doc.building = true;
            try
            {
                return ReadElementFields(doc, o);
            }
            finally
            {
                doc.building = building;
            }
        }

        private static Element ReadElementFields(Document doc, JObject o)
        {
            string cls = (string)o["class"];
            if (!classes.TryGetValue(cls ?? "", out Type type))
            {
                throw new Exceptions.ArgumentException("Unknown element class in stand-in file: " + cls);
            }
            Element e = (Element)Activator.CreateInstance(type, true);
            e.Document = doc;
            if (o["name"] != null) { e.Name = (string)o["name"]; }
            e.categoryId = CategoryId(o["category"], e);
            e.typeId = Id(o["type"]);
            e.LevelId = Id(o["level"]);
            if (o["params"] is JObject ps)
            {
                foreach (JProperty p in ps.Properties())
                {
                    if (Enum.TryParse(p.Name, out BuiltInParameter bip) && e.get_Parameter(bip) is Parameter bp)
                    {
                        bp.value = ValueOf(p.Value, bp.StorageType);
                    }
                    else
                    {
                        Definition bound = doc.ParameterBindings.Bindings().Select(b => b.Key).FirstOrDefault(d => d.Name == p.Name);
                        StorageType st = bound?.StorageType ?? StorageOf(p.Value);
                        e.parameters.Add(new Parameter(e, bound ?? new InternalDefinition(p.Name, BuiltInParameter.INVALID, st), st, ValueOf(p.Value, st)));
                    }
                }
            }
            foreach (JObject en in Items(o, "entities"))
            {
                Schema schema = Schema.Lookup(Guid.Parse((string)en["schema"]));
                if (schema == null)
                {
                    continue;
                }
                Entity entity = new Entity(schema);
                foreach (JProperty f in ((JObject)en["fields"]).Properties())
                {
                    Field field = schema.GetField(f.Name);
                    if (field != null)
                    {
                        entity.values[f.Name] = field.ContainerType != null
                            ? field.ValueType == typeof(ElementId) ? f.Value.Select(Id).ToList() : f.Value.ToObject(typeof(List<>).MakeGenericType(field.ValueType))
                            : field.ValueType == typeof(ElementId) ? Id(f.Value) : f.Value.ToObject(field.ValueType);
                    }
                }
                e.entities[schema.GUID] = entity;
            }
            ReadFields(doc, e, o);
            return e;
        }

        private static JObject WriteElement(Element e)
        {
            JObject o = new JObject { ["class"] = e.GetType().Name, ["id"] = e.Id.IntegerValue, ["name"] = e.Name };
            if (e.categoryId.IntegerValue != -1)
            {
                o["category"] = Enum.IsDefined(typeof(BuiltInCategory), e.categoryId.IntegerValue) ? (JToken)((BuiltInCategory)e.categoryId.IntegerValue).ToString() : e.categoryId.IntegerValue;
            }
            if (e.typeId.IntegerValue != -1) o["type"] = e.typeId.IntegerValue;
            if (e.LevelId.IntegerValue != -1) o["level"] = e.LevelId.IntegerValue;
            JObject ps = new JObject();
            foreach (Parameter p in e.parameters.Where(x => !x.readOnly && x.value != null))
            {
                ps[p.Definition is InternalDefinition d && d.BuiltInParameter != BuiltInParameter.INVALID ? d.BuiltInParameter.ToString() : p.Definition.Name] = Token(p.value);
            }
            if (ps.Count > 0) o["params"] = ps;
            if (e.entities.Count > 0)
            {
                o["entities"] = new JArray(e.entities.Values.Select(en => new JObject
                {
                    ["schema"] = en.Schema.GUID.ToString(),
                    ["fields"] = new JObject(en.values.Select(kv => new JProperty(kv.Key, Token(kv.Value)))),
                }));
            }
            WriteFields(e, o);
            return o;
        }

        /// <summary>A detached copy of an element (for copying between documents).</summary>
        public static Element Clone(Element element)
        {
            Element copy = ReadElement(element.Document, WriteElement(element));
            copy.Document = null;
            return copy;
        }

        internal static void TransformLocation(Element e, Transform t)
        {
            if (e.Location is LocationCurve lc) lc.Curve = lc.Curve.CreateTransformed(t);
            else if (e.Location is LocationPoint lp) lp.Point = t.OfPoint(lp.Point);
        }

        // ---- class fields ----

        private static void ReadFields(Document doc, Element e, JObject o)
        {
            switch (e)
            {
                case Wall w:
                    // A wall's location is always read back as a straight line between two end
                    // points, and WriteFields stores only those end points, so a curved wall,
                    // which Revit allows, becomes straight here.
                    w.location = new LocationCurve(w, Line.CreateBound(Xyz(o["line"][0]), Xyz(o["line"][1])));
                    w.flipped = (bool?)o["flipped"] ?? false;
                    if (w.categoryId.IntegerValue == -1) w.categoryId = new ElementId(BuiltInCategory.OST_Walls);
                    break;
                case FaceWall fw:
                    fw.outline = Points(o["outline"]);
                    fw.holes = Items(o, "holes").Select(Points).ToList();
                    if (fw.categoryId.IntegerValue == -1) fw.categoryId = new ElementId(BuiltInCategory.OST_Walls);
                    break;
                case Opening op:
                    op.hostId = Id(o["host"]);
                    op.points = Points(o["points"]).ToArray();
                    break;
                case HostObjAttributes ht:
                    ht.width = (double?)o["width"] ?? 0;
                    if (o["layers"] != null)
                    {
                        ht.structure = CompoundStructure.CreateSimpleCompoundStructure(Items(o, "layers").Select(l => new CompoundStructureLayer(
                            (double)l["width"], (MaterialFunctionAssignment)Enum.Parse(typeof(MaterialFunctionAssignment), (string)l["function"] ?? "Structure"), Id(l["material"]))).ToList());
                    }
                    if (ht is WallType && ht.categoryId.IntegerValue == -1) ht.categoryId = new ElementId(BuiltInCategory.OST_Walls);
                    break;
                case Level lv:
                    lv.categoryId = new ElementId(BuiltInCategory.OST_Levels);
                    if (o["elevation"] != null) lv.get_Parameter(BuiltInParameter.LEVEL_ELEV).value = (double)o["elevation"];
                    break;
                case Material m:
                    m.categoryId = new ElementId(BuiltInCategory.OST_Materials);
                    if (o["color"] is JArray c) m.color = new Color((byte)c[0], (byte)c[1], (byte)c[2]);
                    break;
                case Family f:
                    if (o["content"] is JObject content)
                    {
                        f.content = ReadDocument(doc.Application, content);
                        f.categoryId = new ElementId(f.content.familyCategory);
                    }
                    break;
                case FamilySymbol fs:
                    fs.familyId = Id(o["family"]);
                    fs.active = (bool?)o["active"] ?? false;
                    break;
                case FamilyInstance fi:
                    fi.location = new LocationPoint(fi, o["point"] != null ? Xyz(o["point"]) : XYZ.Zero);
                    fi.hostId = Id(o["host"]);
                    break;
                case SketchPlane sp:
                    sp.plane = Plane.CreateByOriginAndBasis(Xyz(o["origin"]), Xyz(o["xvec"]), Xyz(o["yvec"]));
                    break;
                case CurveElement ce:
                    // Every curve element is rebuilt as a straight line from two end points, and
                    // WriteFields stores only those end points, so an arc or spline, which a Revit
                    // model curve can hold, comes back as a line.
                    ce.curve = Line.CreateBound(Xyz(o["curve"][0]), Xyz(o["curve"][1]));
                    ce.sketchPlaneId = Id(o["sketchPlane"]);
                    ce.location = new LocationCurve(ce, ce.curve);
                    break;
                case Group g:
                    g.members = Items(o, "members").Select(Id).ToList();
                    break;
                case View v:
                    if (o["viewType"] != null) v.viewType = (ViewType)Enum.Parse(typeof(ViewType), (string)o["viewType"]);
                    v.Scale = (int?)o["scale"] ?? 100;
                    if (v is ViewSchedule vs) vs.ScheduledCategoryId = CategoryId(o["scheduledCategory"], v);
                    break;
            }
            if (e is GenericForm gf)
            {
                gf.subcategoryId = Id(o["subcategory"]);
                gf.sketchPlaneId = Id(o["sketchPlane"]);
                gf.IsSolid = (bool?)o["solid"] ?? true;
                if (gf.categoryId.IntegerValue == -1) gf.categoryId = new ElementId(doc.familyCategory);
                if (gf is Extrusion ex)
                {
                    ex.profile = Items(o, "profile").Select(Points).ToList();
                    ex.StartOffset = (double?)o["start"] ?? 0;
                    ex.EndOffset = (double?)o["end"] ?? 0;
                }
                if (gf is ModelText mt)
                {
                    mt.Text = (string)o["text"];
                    mt.Depth = (double?)o["depth"] ?? 0;
                    mt.position = o["position"] != null ? Xyz(o["position"]) : XYZ.Zero;
                }
            }
            ReadMore(doc, e, o);
        }

        private static void WriteFields(Element e, JObject o)
        {
            switch (e)
            {
                case Wall w:
                    o["line"] = new JArray(Arr(w.LocationLine.GetEndPoint(0)), Arr(w.LocationLine.GetEndPoint(1)));
                    o["flipped"] = w.flipped;
                    break;
                case FaceWall fw:
                    o["outline"] = Arr(fw.outline);
                    o["holes"] = new JArray(fw.holes.Select(Arr));
                    break;
                case Opening op:
                    o["host"] = op.hostId.IntegerValue;
                    o["points"] = Arr(op.points);
                    break;
                case HostObjAttributes ht:
                    o["width"] = ht.width;
                    if (ht.structure != null)
                    {
                        o["layers"] = new JArray(ht.structure.layers.Select(l => new JObject { ["width"] = l.Width, ["function"] = l.Function.ToString(), ["material"] = l.MaterialId.IntegerValue }));
                    }
                    break;
                case Material m:
                    o["color"] = new JArray(m.color.Red, m.color.Green, m.color.Blue);
                    break;
                case Family f:
                    if (f.content != null) o["content"] = WriteDocument(f.content);
                    break;
                case FamilySymbol fs:
                    o["family"] = fs.familyId.IntegerValue;
                    o["active"] = fs.active;
                    break;
                case FamilyInstance fi:
                    o["point"] = Arr(((LocationPoint)fi.Location).Point);
                    o["host"] = fi.hostId.IntegerValue;
                    break;
                case SketchPlane sp:
                    o["origin"] = Arr(sp.plane.Origin);
                    o["xvec"] = Arr(sp.plane.XVec);
                    o["yvec"] = Arr(sp.plane.YVec);
                    break;
                case CurveElement ce:
                    o["curve"] = new JArray(Arr(ce.curve.GetEndPoint(0)), Arr(ce.curve.GetEndPoint(1)));
                    o["sketchPlane"] = ce.sketchPlaneId.IntegerValue;
                    break;
                case Group g:
                    o["members"] = new JArray(g.members.Select(i => i.IntegerValue));
                    break;
                case View v:
                    o["viewType"] = v.ViewType.ToString();
                    o["scale"] = v.Scale;
                    if (v is ViewSchedule vs && vs.ScheduledCategoryId.IntegerValue != -1) o["scheduledCategory"] = vs.ScheduledCategoryId.IntegerValue;
                    break;
            }
            if (e is GenericForm gf)
            {
                o["subcategory"] = gf.subcategoryId.IntegerValue;
                o["sketchPlane"] = gf.sketchPlaneId.IntegerValue;
                o["solid"] = gf.IsSolid;
                if (gf is Extrusion ex)
                {
                    o["profile"] = new JArray(ex.profile.Select(Arr));
                    o["start"] = ex.StartOffset;
                    o["end"] = ex.EndOffset;
                }
                if (gf is ModelText mt)
                {
                    o["text"] = mt.Text;
                    o["depth"] = mt.Depth;
                    o["position"] = Arr(mt.position ?? XYZ.Zero);
                }
            }
            WriteMore(e, o);
        }

        /// <summary>Other stand-in files read and write the fields of the element classes they add.</summary>
        static partial void ReadMore(Document doc, Element e, JObject o);
        static partial void WriteMore(Element e, JObject o);
        static partial void ReadDocumentMore(Document doc, JObject o);
        static partial void WriteDocumentMore(Document doc, JObject o);

        // ---- values ----

        internal static IEnumerable<JToken> Items(JToken o, string name) => o[name] is JArray a ? a : Enumerable.Empty<JToken>();

        internal static ElementId Id(JToken t)
        {
            if (t == null || t.Type == JTokenType.Null) return ElementId.InvalidElementId;
            if (t is JObject o) return new ElementId((int)o["id"]);
            return new ElementId((int)t);
        }

        private static ElementId CategoryId(JToken t, Element e)
        {
            if (t == null) return ElementId.InvalidElementId;
            if (t.Type == JTokenType.String) return new ElementId((BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)t));
            return new ElementId((int)t);
        }

        internal static XYZ Xyz(JToken t) => new XYZ((double)t[0], (double)t[1], (double)t[2]);
        internal static JArray Arr(XYZ p) => new JArray(p.X, p.Y, p.Z);
        internal static JArray Arr(IEnumerable<XYZ> ps) => new JArray(ps.Select(Arr));
        internal static List<XYZ> Points(JToken t) => t == null ? new List<XYZ>() : t.Select(Xyz).ToList();

        private static StorageType StorageOf(JToken t)
        {
            switch (t.Type)
            {
                case JTokenType.Integer: return StorageType.Integer;
                case JTokenType.Float: return StorageType.Double;
                case JTokenType.Object: return StorageType.ElementId;
                default: return StorageType.String;
            }
        }

        private static object ValueOf(JToken t, StorageType st)
        {
            if (t == null || t.Type == JTokenType.Null) return null;
            switch (st)
            {
                case StorageType.Integer: return (int)t;
                case StorageType.Double: return (double)t;
                case StorageType.ElementId: return Id(t);
                default: return (string)t;
            }
        }

        private static JToken Token(object v)
        {
            switch (v)
            {
                case null: return JValue.CreateNull();
                case ElementId id: return new JObject { ["id"] = id.IntegerValue };
                case IEnumerable list when !(v is string): return new JArray(list.Cast<object>().Select(Token));
                default: return JToken.FromObject(v);
            }
        }
    }
}
