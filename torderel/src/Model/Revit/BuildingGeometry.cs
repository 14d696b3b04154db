/*
 * Reads the exterior faces of Revit host elements into an AnchorData model, exchanges that model
 * as XML, and turns each stored polygon back into a generated family that shows either an anchor
 * density or a wind load. LoadFaces fills etics.Geometry, SetConditions and
 * LoadSandwichDefinitions add the inputs, and the XML methods export the model or replace it
 * whole. CreateAndPlaceEticsObjects then builds one family per polygon through CreateEticsObject
 * and places one instance of each at the origin. The computeAnchors flag, fixed in the
 * constructor, chooses between anchor mode and wind-load mode: it sets the sandwich id stored per
 * polygon, the text and material of each family, and whether load numbers or area parameters are
 * written. All methods share the single etics object, so geometry and, in anchor mode, sandwich
 * definitions must be present before families are created.
 */
using Autodesk.Revit.Creation;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.IFC;
using Autodesk.Revit.DB.Structure;
using torderel.Model.Entity;
using torderel.View;
using torderel.ViewModel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using Forms = System.Windows.Forms;

namespace torderel.Model.Revit
{
    /// <summary>
    /// Holds one AnchorData model plus the Revit document and application it reads from and writes
    /// into; every method that changes the document opens its own transaction.
    /// </summary>
    public class BuildingGeometry
    {
        /// <summary>
        /// This is the depth of every extrusion, in internal units. Model text depth is twice this
        /// value, and material volume divided by it gives area.
        /// </summary>
        private const double EXTRUSION = 0.0026246719160105;
        private const string RFT_EXT = ".rft";
        private const string RFA_EXT = ".rfa";
        /// <summary>
        /// Names of Generic Models subcategories that are looked up in each new family document;
        /// the extrusion goes into the first and the model text into the second.
        /// </summary>
        private const string ETICS_CATEGORY = "ETICS_kotveni";
        private const string ETICS_CATEGORY_TAG = "ETICS_kotveni_popiska";
        /// <summary>
        /// Wind loads are rounded to this many digits both when ranking them for colours and when
        /// writing them as text, so equal displayed values share a colour.
        /// </summary>
        private const int WIND_LOAD_DIGITS = 3;
        /// <summary>
        /// Load numbers are clamped at this value, so materials from LOAD_01 to LOAD_11 cover every
        /// rank.
        /// </summary>
        private const int MAX_LOAD_COLOURS = 11;
        /// <summary>
        /// Sandwich id given to every polygon in wind-load mode, where no sandwich types are
        /// linked.
        /// </summary>
        private const int DEFAULT_SANDWICH_ID = 0;
        /// <summary>
        /// Set from AnchorSettings only in anchor mode; in wind-load mode it stays null unless
        /// SetTemplateFamilyPath is called before families are created.
        /// </summary>
        private string templateFamilyPath;
        private Autodesk.Revit.DB.Document doc;
        private Autodesk.Revit.ApplicationServices.Application app;
        private bool computeAnchors;

        /// <summary>
        /// The whole working model; LoadFromXmlFile and SetDataFromXmlString replace the object, so
        /// a reference obtained earlier through AnchorData then points at the old model.
        /// </summary>
        private AnchorData etics = new AnchorData();

        public AnchorData AnchorData
        {
            get
            {
                return etics;
            }
        }

        public BuildingGeometry(Autodesk.Revit.DB.Document doc, Autodesk.Revit.ApplicationServices.Application app, bool computeAnchors = true)
        {
            this.doc = doc;
            this.app = app;
            this.computeAnchors = computeAnchors;
            if (computeAnchors)
            {
                this.templateFamilyPath = AnchorSettings.Instance.AnchorTemplateFamily;
            }
        }

        public void SetTemplateFamilyPath(string path)
        {
            templateFamilyPath = path;
        }

        /// <summary>
        /// With no argument a fixed default file is read; the deserialized model replaces etics
        /// completely, dropping any faces, conditions and sandwiches loaded before.
        /// </summary>
        public void LoadFromXmlFile(string xmlFile = null)
        {
            if (xmlFile == null)
            {
                xmlFile = @"C:\Users\jdoe\Documents\data-input.xml";
            }
            etics = WriteToXml.DeserializeElement<AnchorData>(xmlFile);
        }

        public void LoadFaces(IEnumerable<Autodesk.Revit.DB.Element> elements)
        {
            // Geometry is rebuilt on every call, so polygons from an earlier call are lost, while
            // sandwich definitions and conditions stay.
            etics.Geometry = new Geometry();
            etics.Geometry.Polygons = new List<Polygon>();
            foreach (Autodesk.Revit.DB.Element element in elements)
            {
                Autodesk.Revit.DB.HostObject hostElement = element as Autodesk.Revit.DB.HostObject;
                // Only the first exterior side face reference of each element is used.
                IList<Autodesk.Revit.DB.Reference> sideFaces = HostObjectUtils.GetSideFaces(hostElement, ShellLayerType.Exterior);

                var face = doc.GetElement(sideFaces[0]).GetGeometryObjectFromReference(sideFaces[0]) as Face;

                // The normal is sampled at UV (0,0); for a planar face it is the same at every
                // point.
                XYZ normal = face.ComputeNormal(new UV(0d, 0d));
                IList<CurveLoop> curveLoopList = face.GetEdgesAsCurveLoops();
                // SortCurveLoops groups the loops into outer loops with their inner loops, and
                // each group becomes one polygon.
                IList<IList<CurveLoop>> loopGroups = ExporterIFCUtils.SortCurveLoops(curveLoopList);
                foreach (IList<CurveLoop> loopGroup in loopGroups)
                {
                    Entity.Polygon polygon = new Entity.Polygon();
                    // Ids are 1-based and run on across all elements of this call: after three
                    // polygons the next one gets 4.
                    polygon.Id = etics.Geometry.Polygons.Count + 1;
                    // In anchor mode the element's type id links the polygon to the
                    // SandwichDefinition with the same Id, which CreateEticsObject and
                    // GetAnchorNameById look up later.
                    polygon.SandwichDefinitionId = computeAnchors ? hostElement.GetTypeId().IntegerValue : DEFAULT_SANDWICH_ID;
                    polygon.Polylines = new List<Entity.Polyline>();
                    polygon.Normal = GetPoint(normal);
                    foreach (CurveLoop curveLoop in loopGroup)
                    {
                        // A loop running counterclockwise about the face normal is treated as an
                        // outline, any other as a hole.
                        bool isCounterclockwise = curveLoop.IsCounterclockwise(normal);
                        Entity.Polyline polyline = null;
                        if (isCounterclockwise)
                        {
                            polyline = new Entity.Outline();
                        }
                        else
                        {
                            polyline = new Entity.Hole();
                        }

                        foreach (Autodesk.Revit.DB.Curve curve in curveLoop)
                        {
                            // Because the curves of a closed loop chain end to start, taking each
                            // end point lists every vertex once: a square A→B, B→C, C→D, D→A gives
                            // B, C, D, A. The closing edge is added again when curves are rebuilt.
                            polyline.Add(GetPoint(curve.GetEndPoint(1)));
                        }
                        polygon.Polylines.Add(polyline);
                    }
                    etics.Geometry.Polygons.Add(polygon);
                }
                // For walls, faces of joined walls lying in the same plane as this exterior face
                // are added too.
                if (hostElement is Wall)
                {
                    Autodesk.Revit.DB.Options options = new Autodesk.Revit.DB.Options();
                    options.ComputeReferences = true;
                    // The polygon most recently added, normally the last loop group of this wall's
                    // face; opposite-facing neighbour loops are cut into it as holes.
                    var mainPolygon = etics.Geometry.Polygons.LastOrDefault();

                    IEnumerable<Autodesk.Revit.DB.HostObject> neighbours = GetWallNeighbours(hostElement);
                    foreach (Autodesk.Revit.DB.HostObject neighbour in neighbours)
                    {
                        GeometryElement ge = neighbour.get_Geometry(options);
                        foreach (GeometryObject go in ge)
                        {
                            Solid solid = go as Solid;
                            if (solid != null)
                            {
                                foreach (Face neighbourFace in solid.Faces)
                                {
                                    XYZ neighbourNormal = neighbourFace.ComputeNormal(new UV(0, 0));
                                    // A neighbour face facing the same way is only taken when both
                                    // faces are planar.
                                    if (neighbourNormal.IsAlmostEqualTo(normal) && neighbourFace is PlanarFace && face is PlanarFace)
                                    {
                                        var planarFace = neighbourFace as PlanarFace;
                                        // The distance must be exactly zero, so only a neighbour
                                        // face whose origin coincides with this face's origin is
                                        // taken.
                                        if (planarFace.Origin.DistanceTo((face as PlanarFace).Origin) == 0d)
                                        {
                                            IList<CurveLoop> neighbourLoops = neighbourFace.GetEdgesAsCurveLoops();
                                            IList<IList<CurveLoop>> neighbourLoopGroups = ExporterIFCUtils.SortCurveLoops(neighbourLoops);
                                            foreach (IList<CurveLoop> neighbourLoopGroup in neighbourLoopGroups)
                                            {
                                                foreach (CurveLoop curveLoop in neighbourLoopGroup)
                                                {
                                                    // Each loop of the matching neighbour face becomes
                                                    // its own polygon with one outline, taking the
                                                    // wall's sandwich id and the neighbour's normal;
                                                    // start points are used here instead of end points.
                                                    Entity.Polygon polygon = new Entity.Polygon();
                                                    polygon.Id = etics.Geometry.Polygons.Count + 1;
                                                    polygon.SandwichDefinitionId = computeAnchors ? hostElement.GetTypeId().IntegerValue : DEFAULT_SANDWICH_ID;
                                                    Entity.Polyline polyline = new Entity.Outline();
                                                    polygon.Normal = GetPoint(neighbourNormal);
                                                    foreach (Autodesk.Revit.DB.Curve curve in curveLoop)
                                                    {
                                                        polyline.Add(GetPoint(curve.GetEndPoint(0)));
                                                    }
                                                    polygon.Polylines.Add(polyline);
                                                    etics.Geometry.Polygons.Add(polygon);

                                                }
                                            }
                                            // A face already taken as a same-direction match is
                                            // not checked again as an opposite one.
                                            continue;
                                        }
                                    }
                                    // A coplanar neighbour face pointing the opposite way is
                                    // turned into holes of the main polygon rather than into new
                                    // polygons.
                                    if (neighbourNormal.Negate().IsAlmostEqualTo(normal) && neighbourFace is PlanarFace && face is PlanarFace)
                                    {
                                        var planarFace = neighbourFace as PlanarFace;
                                        if (planarFace.Origin.DistanceTo((face as PlanarFace).Origin) == 0d)
                                        {
                                            IList<CurveLoop> neighbourLoops = neighbourFace.GetEdgesAsCurveLoops();
                                            IList<IList<CurveLoop>> neighbourLoopGroups = ExporterIFCUtils.SortCurveLoops(neighbourLoops);
                                            foreach (IList<CurveLoop> neighbourLoopGroup in neighbourLoopGroups)
                                            {
                                                foreach (CurveLoop curveLoop in neighbourLoopGroup)
                                                {
                                                    Entity.Polyline polyline = new Entity.Hole();

                                                    foreach (Autodesk.Revit.DB.Curve curve in curveLoop)
                                                    {
                                                        polyline.Add(GetPoint(curve.GetEndPoint(0)));
                                                    }
                                                    // When no polygon exists yet, these holes are
                                                    // dropped.
                                                    if(mainPolygon != null)
                                                    {
                                                        mainPolygon.Polylines.Add(polyline);
                                                    }
                                                }
                                            }
                                        }
                                        
                                    }
                                }
                            }

                        }
                    }

                }
            }
        }

        /// <summary>
        /// Writes the current model to a fixed file path.
        /// </summary>
        public void WriteXmlFile()
        {
            WriteToXml.SerializeElement<AnchorData>(etics, @"C:\Users\jdoe\Documents\hmozdinky.xml");
        }

        /// <summary>
        /// Serialized form of the current model, readable back through SetDataFromXmlString.
        /// </summary>
        public string GetXmlString()
        {
            return WriteToXml.SerializeToString<AnchorData>(etics);
        }

        public void SetDataFromXmlString(string data)
        {
            this.etics = WriteToXml.DeserializeFromString<AnchorData>(data);
        }

        /// <summary>
        /// Writes the wind and terrain inputs into the model. Wind speed is only overwritten when
        /// positive, so the default 0 keeps a value already present, for example from XML; every
        /// other argument, zero defaults included, overwrites its field.
        /// </summary>
        public void SetConditions(string computationType, int windCategory, int terrainCatIndex, double terrainDist, double windSpeed = 0, double terrainAltitude = 0, double siteCoastDist = 0, double siteUrbanAreaDist = 0)
        {
            etics.ComputationType = computationType;
            if(windSpeed > 0)
            {
                etics.WindSpeed = windSpeed;
            }
            
            etics.WindCategory = windCategory;
            etics.TerrainCategory = terrainCatIndex;
            etics.TerrainDistance = terrainDist;
            etics.TerrainAltitude = terrainAltitude;
            etics.SiteCoastDistance = siteCoastDist;
            etics.SiteUrbanAreaDistance = siteUrbanAreaDist;
        }

        /// <summary>
        /// Rebuilds the sandwich list from the view models. Each Id has to equal the type id stored
        /// on the polygons in LoadFaces for anchor names and text to be found, and every view model
        /// needs a SelectedAnchor.
        /// </summary>
        public void LoadSandwichDefinitions(ObservableCollection<SandwichAnchorViewModel> sandwiches)
        {
            etics.SandwichDefinitions = new List<SandwichDefinition>();
            var dataSandwiches = etics.SandwichDefinitions;
            foreach (SandwichAnchorViewModel viewModel in sandwiches)
            {
                SandwichDefinition definition = new SandwichDefinition();
                definition.Id = viewModel.Id;
                definition.Name = viewModel.SandwichName;
                definition.InsulationType = viewModel.Insulation;
                definition.UnderlayType = viewModel.Substrate;
                definition.AnchorName = viewModel.SelectedAnchor.Name;
                definition.MontageType = viewModel.SelectedAnchor.Montage;
                definition.Rpanel = viewModel.SelectedAnchor.Rpanel;
                definition.Rjoint = viewModel.SelectedAnchor.Rjoint;
                definition.Nrk = viewModel.SelectedAnchor.Nrk;
                definition.SystemKlasse = viewModel.SelectedAnchor.SystemKlasse;
                definition.EticsDensity = viewModel.SelectedAnchor.EticsDensity;
                definition.AnchorSchema = viewModel.SelectedAnchor.Schema;
                dataSandwiches.Add(definition);
            }
        }

        /// <summary>
        /// Walks both ends of the wall's location curve (indices 0 and 1) and yields each other
        /// wall joined there; a wall joined at both ends is yielded twice. Results are produced
        /// lazily, so joins are read while the caller enumerates.
        /// </summary>
        private IEnumerable<Autodesk.Revit.DB.HostObject> GetWallNeighbours(Autodesk.Revit.DB.HostObject wall)
        {
            {
                Autodesk.Revit.DB.LocationCurve lc = wall.Location as Autodesk.Revit.DB.LocationCurve;
                for (int j = 0; j <= 1; ++j)
                {
                    Autodesk.Revit.DB.ElementArray eArr = lc.get_ElementsAtJoin(j);
                    if (null != eArr && !eArr.IsEmpty)
                    {
                        for (int i = 0; i < eArr.Size; ++i)
                        {
                            Autodesk.Revit.DB.Element e = eArr[i];
                            if (e is Autodesk.Revit.DB.Wall && e.Id != wall.Id)
                            {
                                yield return e as Autodesk.Revit.DB.Wall;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws every polygon as coloured model curves in the active view, all inside one
        /// transaction.
        /// </summary>
        public void SketchWallFace()
        {
            Autodesk.Revit.DB.View view = doc.ActiveView;
            Autodesk.Revit.Creation.Application creapp = app.Create;
            Autodesk.Revit.Creation.Document credoc = doc.Create;

            using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(doc))
            {
                transaction.Start("Wall Profile");
                // The colour starts at pure red and each polygon moves 25 from red toward green,
                // so adjacent polygons differ visibly.
                byte R = 255;
                byte G = 0;
                foreach (Entity.Polygon item in etics.Geometry.Polygons)
                {
                    if (R < 0)
                    {
                        R = 255;
                    }
                    if (G > 255)
                    {
                        G = 0;
                    }
                    SketchElement(item, creapp, credoc, view, new Autodesk.Revit.DB.Color(R, G, 0));
                    R -= 25;
                    G += 25;
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Creates and places one family per polygon while reporting progress in the window, then
        /// shows a completion message, by default the localized success text.
        /// </summary>
        public void CreateAndPlaceEticsObjects(ProgressWindow window, string doneMessage = null)
        {
            int count = etics.Geometry.Polygons.Count;
            window.Show();
            List<double> values = new List<double>();
            // In wind-load mode the distinct rounded wind loads are collected to rank polygons by
            // load.
            if (!computeAnchors)
            {
                foreach (var item in etics.Geometry.Polygons)
                {
                    double p = Math.Round(item.WindLoad, WIND_LOAD_DIGITS);
                    if (!values.Contains(p))
                    {
                        values.Add(p);
                    }
                }
            }
            // Sorting ascending makes the rank grow with the load.
            values = values.OrderBy(x => x).ToList();

            List<Family> families = new List<Family>();
            for (int i = 0; i < count; i++)
            {
                var polygon = etics.Geometry.Polygons[i];

                if (!computeAnchors)
                {
                    // The load is always in the list, so FindIndex returns 0 or more and the
                    // increment gives a 1-based rank. With loads 0.5, 0.8, 0.5 the list is [0.5,
                    // 0.8] and the polygons get 1, 2, 1.
                    int index = values.FindIndex(a => a == Math.Round(polygon.WindLoad, WIND_LOAD_DIGITS));
                    index++;

                    // From the eleventh distinct load on, every polygon shares the last number,
                    // 11.
                    if (index < MAX_LOAD_COLOURS)
                    {
                        polygon.LoadNumber = index;
                    }
                    else
                    {
                        polygon.LoadNumber = MAX_LOAD_COLOURS;
                    }
                }

                // Null results are kept in the list so progress matches the polygon count;
                // placement skips them.
                families.Add(CreateEticsObject(doc, app, polygon));

                window.UpdateProgress(i + 1, count);
            }
            List<FamilyInstance> instances = new List<FamilyInstance>();

            // All placements share one transaction, and each instance goes to the origin because
            // the family geometry already sits at model coordinates.
            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Place family instance");

                foreach (Family family in families)
                {
                    if (family != null)
                    {
                        ElementId fsid = family.GetFamilySymbolIds().FirstOrDefault();
                        if (fsid != null && fsid != ElementId.InvalidElementId)
                        {
                            var fs = doc.GetElement(fsid) as FamilySymbol;
                            // An inactive symbol is activated and the document regenerated before
                            // an instance of it is placed.
                            if (!fs.IsActive)
                            {
                                fs.Activate();
                                doc.Regenerate();
                            }
                            instances.Add(doc.Create.NewFamilyInstance(new XYZ(), fs, StructuralType.NonStructural));
                        }
                    }
                }
                transaction.Commit();
            }

            // In anchor mode the computed host area of each placed instance is copied into the
            // type's area parameter, overwriting the value set while loading; each write gets its
            // own transaction, rolled back when the parameter is missing.
            if (computeAnchors)
            {
                foreach (FamilyInstance familyInstance in instances)
                {
                    double area = familyInstance.get_Parameter(BuiltInParameter.HOST_AREA_COMPUTED).AsDouble();

                    using (Transaction tr = new Transaction(doc))
                    {
                        tr.Start("Set anchor area parameter");

                        Autodesk.Revit.DB.Parameter p = familyInstance.Symbol.LookupParameter(GetAreaParamName());
                        if (p != null)
                        {
                            p.Set(area);
                            tr.Commit();
                        }
                        else
                        {
                            tr.RollBack();
                        }

                    }
                }
            }

            if (window != null)
            {
                window.Close();
                window = null;
            }
            // A temporary topmost form is the owner, so the message box shows above the main
            // window.
            using (Forms.Form form = new Forms.Form())
            {
                form.TopMost = true;
                if (doneMessage == null)
                {
                    doneMessage = AnchorSettings.Instance.Strings["MSG_ANCHOR_SUCCESSFULLY_GENERATED"];
                }
                Forms.MessageBox.Show(form, doneMessage, "Info", Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Places the families without progress, colour ranking or the area step. Null families are
        /// dropped before placement, and xmlData is not read.
        /// </summary>
        public void CreateAndPlaceEticsObjects(string xmlData)
        {
            List<Family> families = new List<Family>();
            foreach (Entity.Polygon polygon in etics.Geometry.Polygons)
            {
                Family family = CreateEticsObject(doc, app, polygon);
                if (family != null)
                {
                    families.Add(family);
                }
            }

            using (Transaction transaction = new Transaction(doc))
            {
                transaction.Start("Place family instance");
                List<FamilyInstance> instances = new List<FamilyInstance>();

                foreach (Family family in families)
                {
                    // Only the first symbol of each family is placed.
                    ElementId fsid = family.GetFamilySymbolIds().FirstOrDefault();
                    if (fsid != ElementId.InvalidElementId)
                    {

                        var fs = doc.GetElement(fsid) as FamilySymbol;
                        if (!fs.IsActive)
                        {
                            fs.Activate();
                            doc.Regenerate();
                        }
                        instances.Add(doc.Create.NewFamilyInstance(new XYZ(), fs, StructuralType.NonStructural));
                    }
                }
                transaction.Commit();
            }
        }

        /// <summary>
        /// Builds a family for one polygon from the template: an extrusion of the polygon's outline
        /// plus model text, saved to a temporary file, loaded into targetDoc and, in anchor mode,
        /// given type parameters. Any failure shows its message and returns null.
        /// </summary>
        private Family CreateEticsObject(Autodesk.Revit.DB.Document targetDoc, Autodesk.Revit.ApplicationServices.Application app, Polygon polygon)
        {
            // Polygons with an anchor density above 16 get no family.
            if (polygon.AnchorDensity > 16)
            {
                return null;
            }
            Family family = null;

            // The template path with its extension replaced by "_<guid>.rfa" gives every polygon its
            // own temporary file next to the template. For example, "anchors.rft" becomes
            // "anchors_<guid>.rfa". The unique file name also gives each loaded family a name that
            // differs from earlier ones.
            string tempPath = Path.ChangeExtension(templateFamilyPath, null) + string.Concat("_", Guid.NewGuid().ToString(), RFA_EXT);
            Autodesk.Revit.DB.Document fdoc = null;
            try
            {
                // A fresh family document is created from the template for each polygon.
                fdoc = app.NewFamilyDocument(templateFamilyPath);


                Autodesk.Revit.Creation.Application creapp = app.Create;
                Autodesk.Revit.Creation.FamilyItemFactory factory = fdoc.FamilyCreate;

                Extrusion extrusion;

                using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(fdoc))
                {
                    transaction.Start("Create lines");
                    // One curve array per polyline; the sketch plane comes from the first one
                    // only, so the other polylines have to lie in the same plane.
                    CurveArrArray curveArrArray = GetCurvesArrayFromPolygon(polygon, creapp);
                    CurveLoop curveLoop = GetCurveLoopFromCurveArray(curveArrArray[0], creapp);

                    Autodesk.Revit.DB.Plane plane = curveLoop.GetPlane();

                    // These branches rebuild the plane basis from the sign pattern of the stored
                    // normal so the text reads upright. For vertical faces X becomes horizontal in
                    // the face and Y points up: normal (-0.6, 0.8, 0) gives X = (-0.8, -0.6, 0), Y
                    // = (0, 0, 1). The comparisons are exact, so a normal with a tiny nonzero
                    // component matches no branch and keeps the loop's own plane.
                    if (polygon.Normal.X < 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), -1 * Math.Abs(plane.Normal.X), 0), new XYZ(0d, 0d, 1d));
                    }
                    else if (polygon.Normal.X > 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), Math.Abs(plane.Normal.X), 0), new XYZ(0d, 0d, 1d));
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y < 0 && polygon.Normal.Z == 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(Math.Abs(plane.Normal.Y), 0, 0), new XYZ(0d, 0d, 1d));
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z == 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, new XYZ(-1 * Math.Abs(plane.Normal.Y), 0, 0), new XYZ(0d, 0d, 1d));
                    }
                    else if (polygon.Normal.X < 0 && polygon.Normal.Y == 0 && polygon.Normal.Z > 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec.Negate(), plane.XVec);
                    }
                    else if (polygon.Normal.X > 0 && polygon.Normal.Y == 0 && polygon.Normal.Z < 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec.Negate(), plane.XVec);
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z > 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec.Negate(), plane.YVec.Negate());
                    }
                    else if (polygon.Normal.X == 0 && polygon.Normal.Y > 0 && polygon.Normal.Z < 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.XVec.Negate(), plane.YVec.Negate());
                    }
                    else if (polygon.Normal.X > 0 && polygon.Normal.Y == 0 && polygon.Normal.Z > 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec, plane.XVec.Negate());
                    }
                    else if (polygon.Normal.X < 0 && polygon.Normal.Y == 0 && polygon.Normal.Z < 0d)
                    {
                        plane = Autodesk.Revit.DB.Plane.CreateByOriginAndBasis(plane.Origin, plane.YVec, plane.XVec.Negate());
                    }

                    Autodesk.Revit.DB.SketchPlane sketchPlane = Autodesk.Revit.DB.SketchPlane.Create(fdoc, plane);

                    if (computeAnchors)
                    {
                        string value = GetAnchorText();
                        // {0} is the density and {1} the anchor name of the sandwich whose Id
                        // equals the polygon's sandwich id. With no such sandwich FirstOrDefault
                        // yields null, the exception is caught below, and no family is returned.
                        // The text depth is twice the extrusion depth, centred at the plane
                        // origin.
                        ModelText modelText = factory.NewModelText(string.Format(value, polygon.AnchorDensity, etics.SandwichDefinitions.Where(x => x.Id == polygon.SandwichDefinitionId).FirstOrDefault().AnchorName), null, sketchPlane, new XYZ(0, 0, 0), HorizontalAlign.Center, EXTRUSION * 2);

                        modelText.Subcategory = fdoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY_TAG);
                        extrusion = factory.NewExtrusion(true, curveArrArray, sketchPlane, EXTRUSION);
                        // The offsets centre the extrusion on the sketch plane: it spans from
                        // -EXTRUSION/2 to +EXTRUSION/2, so its thickness is EXTRUSION.
                        extrusion.StartOffset = -EXTRUSION / 2;
                        extrusion.EndOffset = EXTRUSION / 2;

                        extrusion.Subcategory = fdoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY);
                        // The material is chosen by density, so density 6 looks up a material
                        // named "ETICS_6".
                        ElementId materialId = Utils.FindElementIdByName<Autodesk.Revit.DB.Material>(fdoc, string.Format("ETICS_{0}", polygon.AnchorDensity));

                        extrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(materialId);
                    }
                    else
                    {
                        // First line is the pull value, second the push value with a minus sign,
                        // both rounded to three digits: 0.51234 and 0.3 give " 0.512 kN/m²" and
                        // "-0.3 kN/m²". string.Format uses the current culture's decimal
                        // separator.
                        string windValueText = " {0} kN/m²\n-{1} kN/m²";
                        ModelText modelText = factory.NewModelText(string.Format(windValueText, Math.Round(polygon.WindLoad, WIND_LOAD_DIGITS), Math.Round(polygon.WindLoadPush, WIND_LOAD_DIGITS)), null, sketchPlane, new XYZ(0, 0, 0), HorizontalAlign.Center, EXTRUSION * 2);
                        modelText.Subcategory = fdoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY_TAG);
                        extrusion = factory.NewExtrusion(true, curveArrArray, sketchPlane, EXTRUSION);
                        extrusion.StartOffset = -EXTRUSION / 2;
                        extrusion.EndOffset = EXTRUSION / 2;
                        extrusion.Subcategory = fdoc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel).SubCategories.get_Item(ETICS_CATEGORY);
                        // Load number 3 gives "LOAD_03"; when no such material exists an exception
                        // is thrown and caught below.
                        ElementId materialId = Utils.FindElementIdByName<Autodesk.Revit.DB.Material>(fdoc, string.Format("LOAD_{0:00}", polygon.LoadNumber));
                        if (materialId != null)
                        {
                            extrusion.get_Parameter(BuiltInParameter.MATERIAL_ID_PARAM).Set(materialId);
                        }
                        else
                        {
                            throw new Exception("Material not found");
                        }
                    }

                    transaction.Commit();
                }


                // The family has to exist as a file because LoadFamily loads from a path.
                fdoc.SaveAs(tempPath);

                using (Autodesk.Revit.DB.Transaction trans = new Autodesk.Revit.DB.Transaction(targetDoc))
                {
                    trans.Start("Load Family");

                    if (!targetDoc.LoadFamily(tempPath, out family))
                    {
                        throw new Exception("Cannot load anchor family");
                    }

                    if (computeAnchors)
                    {
                        // Anchor mode writes density, anchor name and area into every type of the
                        // loaded family. Area is the material volume divided by the extrusion
                        // thickness: a volume of 0.5×EXTRUSION gives an area of 0.5 in internal
                        // units.
                        foreach (ElementId fsid in family.GetFamilySymbolIds())
                        {
                            Autodesk.Revit.DB.Element fs = targetDoc.GetElement(fsid);
                            fs.LookupParameter(GetAnchorPcsParamName()).Set(polygon.AnchorDensity);
                            fs.LookupParameter(GetAnchorParamName()).Set(GetAnchorNameById(polygon.SandwichDefinitionId));

                            double area = fs.GetMaterialVolume(Utils.FindElementIdByName<Autodesk.Revit.DB.Material>(targetDoc, string.Format("ETICS_{0}", polygon.AnchorDensity)))/EXTRUSION;
                            fs.LookupParameter(GetAreaParamName()).Set(area); 
                        }
                    }
                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Returning null makes both placement methods skip this polygon.
                family = null;
                MessageBox.Show(ex.Message);
            }
            finally
            {
                if (fdoc != null)
                {
                    // The family document is closed without saving and the temporary file deleted;
                    // a failed delete is ignored so it cannot replace the family result.
                    fdoc.Close(false);
                    if (File.Exists(tempPath))
                    {

                        try
                        {
                            File.Delete(tempPath);
                        }
                        catch
                        {
                        }
                    }
                    
                }
            }
            return family;
        }

        private void RotateElement(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Element element)
        {
            XYZ p1 = new XYZ(10, 20, 0);
            XYZ p2 = new XYZ(10, 20, 30);
            Line ax = Line.CreateBound(p1, p2);
            ElementTransformUtils.RotateElement(doc, element.Id, ax, (Math.PI / 3));
        }

        /// <summary>
        /// Puts all polylines of the polygon into one curve array, creates model curves on a sketch
        /// plane taken from them, overrides their projection line colour in the view and groups
        /// them.
        /// </summary>
        private void SketchElement(Entity.Polygon polygon, Autodesk.Revit.Creation.Application creapp, Autodesk.Revit.Creation.Document credoc, Autodesk.Revit.DB.View view, Autodesk.Revit.DB.Color color)
        {
            Autodesk.Revit.DB.CurveArray curveArray = GetCurvesFromPolygon(polygon, creapp);
            if (!curveArray.IsEmpty)
            {
                Autodesk.Revit.DB.CurveLoop cl = GetCurveLoopFromCurveArray(curveArray, creapp);
                Autodesk.Revit.DB.Plane plane = cl.GetPlane();
                Autodesk.Revit.DB.SketchPlane sketchPlane = Autodesk.Revit.DB.SketchPlane.Create(doc, plane);

                Autodesk.Revit.DB.ModelCurveArray modelCurveArray = credoc.NewModelCurveArray(curveArray, sketchPlane);



                System.Collections.Generic.ICollection<Autodesk.Revit.DB.ElementId> modelCurveIds = new System.Collections.Generic.List<Autodesk.Revit.DB.ElementId>();

                foreach (Autodesk.Revit.DB.ModelCurve modelCurve in modelCurveArray)
                {
                    Autodesk.Revit.DB.OverrideGraphicSettings og = view.GetElementOverrides(modelCurve.Id);
                    og.SetProjectionLineColor(color);
                    view.SetElementOverrides(modelCurve.Id, og);
                    modelCurveIds.Add(modelCurve.Id);
                }

                credoc.NewGroup(modelCurveIds);
            }
        }

        /// <summary>
        /// Copies the curves into a list for CurveLoop.Create; the order of the array is kept, so
        /// the curves must already chain end to start.
        /// </summary>
        private Autodesk.Revit.DB.CurveLoop GetCurveLoopFromCurveArray(Autodesk.Revit.DB.CurveArray curveArray, Autodesk.Revit.Creation.Application creapp)
        {
            IList<Autodesk.Revit.DB.Curve> curves = new List<Autodesk.Revit.DB.Curve>();
            foreach (Autodesk.Revit.DB.Curve curve in curveArray)
            {
                curves.Add(curve);
            }
            return Autodesk.Revit.DB.CurveLoop.Create(curves);
        }

        private Autodesk.Revit.DB.CurveArray GetCurvesFromPolygon(Entity.Polygon polygon, Autodesk.Revit.Creation.Application creapp)
        {
            Autodesk.Revit.DB.CurveArray ca = creapp.NewCurveArray();
            foreach (Entity.Polyline polyline in polygon.Polylines)
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    int j = i + 1;
                    if (j == polyline.Count)
                    {
                        j = 0;
                    }
                    Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[j]));
                    ca.Append(line);
                }
            }
            return ca;
        }

        private Autodesk.Revit.DB.CurveLoop GetCurveLoopFromPolygon(Entity.Polygon polygon)
        {
            IList<Autodesk.Revit.DB.Curve> curveList = new List<Autodesk.Revit.DB.Curve>();
            foreach (Entity.Polyline polyline in polygon.Polylines)
            {
                for (int i = 0; i < polyline.Count; i++)
                {
                    int j = i + 1;
                    if (j == polyline.Count)
                    {
                        j = 0;
                    }
                    Autodesk.Revit.DB.Line item = Autodesk.Revit.DB.Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[j]));
                    curveList.Add(item);
                }
            }
            return CurveLoop.Create(curveList);
        }

        /// <summary>
        /// Same closed segments as GetCurvesFromPolygon, but each polyline gets its own curve array
        /// and their order is kept, so index 0 is the polygon's first polyline.
        /// </summary>
        private Autodesk.Revit.DB.CurveArrArray GetCurvesArrayFromPolygon(Entity.Polygon polygon, Autodesk.Revit.Creation.Application creapp)
        {
            Autodesk.Revit.DB.CurveArrArray curveArrArray = new CurveArrArray();

            foreach (Entity.Polyline polyline in polygon.Polylines)
            {
                Autodesk.Revit.DB.CurveArray ca = creapp.NewCurveArray();
                for (int i = 0; i < polyline.Count; i++)
                {
                    int j = i + 1;
                    if (j == polyline.Count)
                    {
                        j = 0;
                    }
                    Autodesk.Revit.DB.Line line = Autodesk.Revit.DB.Line.CreateBound(GetXYZ(polyline[i]), GetXYZ(polyline[j]));
                    ca.Append(line);
                }
                curveArrArray.Append(ca);
            }
            return curveArrArray;
        }

        /// <summary>
        /// Převod Autodesk.Revit.DB.XYZ na Entity.Point (v metrech)
        /// </summary>
        private Entity.Point GetPoint(Autodesk.Revit.DB.XYZ xyz)
        {
            return new Entity.Point
            {
                X = Utils.ToMeters(xyz.X),
                Y = Utils.ToMeters(xyz.Y),
                Z = Utils.ToMeters(xyz.Z)
            };
        }

        /// <summary>
        /// Převod Entity.Point (v metrech) na Autodesk.Revit.DB.XYZ
        /// </summary>
        private XYZ GetXYZ(Entity.Point point)
        {
            return new Autodesk.Revit.DB.XYZ(Utils.ToFeet(point.X), Utils.ToFeet(point.Y), Utils.ToFeet(point.Z));
        }

        /// <summary>
        /// Returns an empty string when no sandwich has the id, where the text lookup in
        /// CreateEticsObject fails instead.
        /// </summary>
        private string GetAnchorNameById(int sandwichId)
        {
            var item = etics.SandwichDefinitions.Where(x => x.Id == sandwichId).FirstOrDefault();
            if (item != null)
            {
                return item.AnchorName;
            }
            return String.Empty;
        }

        /// <summary>
        /// Format for the anchor text: {0} is the density per square metre, {1} the anchor name on
        /// the second line; any language other than "cs" or "de" gets English.
        /// </summary>
        protected string GetAnchorText()
        {
            switch (App.Lang)
            {
                case "cs": return "{0} ks/m²\n{1}";
                case "de": return "{0} stk/m²\n{1}";
                default: return "{0} pcs./m²\n{1}";
            }
        }

        /// <summary>
        /// The parameter names below must match the names defined in the template family for the
        /// current language, because they are found through LookupParameter by name; other
        /// languages fall back to English.
        /// </summary>
        protected string GetAreaParamName()
        {
            switch (App.Lang)
            {
                case "cs": return "Plocha";
                case "de": return "Oberfläche";
                case "es": return "Área";
                default: return "Area";
            }
        }

        protected string GetAnchorPcsParamName()
        {
            switch (App.Lang)
            {
                case "cs": return "Počet hmoždinek na m2";
                case "de": return "Dübel pro m2";
                case "es": return "Número anclajes por m2";
                default: return "Anchors per m2";
            }
        }

        protected string GetAnchorParamName()
        {
            switch (App.Lang)
            {
                case "cs": return "Hmoždinka";
                case "de": return "Dübel";
                case "es": return "Anclaje";
                default: return "Anchor";
            }
        }
    }
}
