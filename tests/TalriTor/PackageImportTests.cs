/*
 * Imports catalogue packages into small projects written as JSON text and checks the elements that
 * result, using a fresh App and UIApplication for each import. A sandwich package becomes a wall
 * type, an object family is loaded, and a cadastre map becomes a plan view with lines, text notes,
 * an ortho image and a terrain surface. Each import goes through an ElementImportHandler method
 * that reports back through a Callback, and every test first checks that the reported code is 0.
 * All files live in a per-instance temporary folder, except the family and image files, which go
 * into the settings folders and are deleted in finally blocks.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex;
using TalriTor;
using TalriTor.Common;
using Xunit;
using Sandwich = TalriTor.Common.Objects.Sandwich;

namespace Tests.TalriTor
{
    /// <summary>Tests that show the add-in's windows run alone, after the others (WinForms on other threads crash Mono).</summary>
    [CollectionDefinition("Add-in windows", DisableParallelization = true)]
    public class AddinWindows { }

    /// <summary>
    /// Catalogue packages imported into a project of the Revit stand-in through
    /// ElementImportHandler, as RevitAddon hands them over.
    /// </summary>
    [Collection("Add-in windows")]
    public class PackageImportTests : IDisposable
    {
        /// <summary>
        /// The GUID gives each test instance its own folder, because xUnit makes a new instance per
        /// test and these tests all reuse the same file names inside it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "talritor-import-" + Guid.NewGuid().ToString("N"));

        public PackageImportTests()
        {
            Directory.CreateDirectory(dir);
        }

        /// <summary>
        /// The delete is recursive, so the project, package and terrain files written by a test go
        /// with the folder.
        /// </summary>
        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Records the code passed to Completed; Code stays null until Completed runs, so asserting
        /// Equal(0, Code) also fails when the handler never reports.
        /// </summary>
        private class Callback : StringCompletedCallback
        {
            public int? Code;
            public Callback() : base(0) { }
            /// <summary>
            /// IsCompleted is set with the code, so anything waiting on the callback sees both
            /// together.
            /// </summary>
            public override void Completed(int aCode) { Code = aCode; IsCompleted = true; }
        }

        /// <summary>
        /// Builds one layer's Material element; r sets only the red channel, so each layer's
        /// material can be told apart by colour (EPS is given 240), and every material carries a
        /// fire_class user property.
        /// </summary>
        private static string LayerMaterial(string name, int r) => $@"<Material><Name>{name}</Name><Manufacturer>Acme</Manufacturer><Class>Masonry</Class>
  <Color R=""{r}"" G=""10"" B=""10"" /><ThermalProperties><Name>{name} thermal</Name><ThermalConductivity>0.04</ThermalConductivity></ThermalProperties>
  <SolveRiaUserData><XMLProperties><Property Name=""fire_class"">A1</Property></XMLProperties></SolveRiaUserData></Material>";

        /// <summary>
        /// The layers in the XML are listed out of order (2, 1, 3), so the assertions show that the
        /// wall type's layers follow Order and not document order.
        /// </summary>
        [Fact]
        public void Sandwich_package_becomes_a_wall_type_with_its_layers_core_and_materials()
        {
            string project = Path.Combine(dir, "project.rvt");
            // The project holds one other wall type, which gives the import an existing type to
            // start from; 0.98 ft is about 298.7 mm.
            File.WriteAllText(project, @"{ ""kind"": ""project"", ""elements"": [
  { ""class"": ""WallType"", ""id"": 5, ""name"": ""Generic 300"", ""width"": 0.98, ""layers"": [ { ""width"": 0.98, ""function"": ""Structure"" } ] } ] }");
            string xml = Path.Combine(dir, "sandwich.xml");
            File.WriteAllText(xml, @"<?xml version=""1.0"" encoding=""utf-8""?>
<Sandwich><Name>ETICS 200</Name><Guid>3a0b5f0e-1c7d-4f2a-9b8e-6d5c4b3a2f10</Guid><Description>Brick with insulation</Description><Cost>45.5</Cost>
  <SandwichType>1</SandwichType><Files />
  <Layers>
    <Layer><Order>2</Order><Width>175</Width><Priority>1</Priority><IsCore>true</IsCore>" + LayerMaterial("Brick", 180) + @"</Layer>
    <Layer><Order>1</Order><Width>200</Width><Priority>3</Priority><IsWrapping>true</IsWrapping>" + LayerMaterial("EPS", 240) + @"</Layer>
    <Layer><Order>3</Order><Width>0.2</Width><Priority>4</Priority>" + LayerMaterial("Plaster", 200) + @"</Layer>
  </Layers>
  <SolveRiaUserData><XMLProperties><Property Name=""wind_load"">1</Property></XMLProperties></SolveRiaUserData>
</Sandwich>");

            // App.lang and App.mainApp are static and must be set before the handler runs; each
            // test sets them again because tests can run in any order.
            App.lang = "en";
            App.mainApp = new App();
            var uiApp = new UIApplication(new Application());
            Document doc = uiApp.Application.OpenDocumentFile(project);
            Sandwich sandwich = XmlParser.DeserializeElement<Sandwich>(xml);
            var callback = new Callback();

            // The handler receives the UIApplication and finds the document through it, so the doc
            // opened above is the one that is checked.
            new ElementImportHandler().ImportSandwich(uiApp, sandwich, callback);

            Assert.Equal(0, callback.Code);
            WallType type = new FilteredElementCollector(doc).OfClass(typeof(WallType)).Cast<WallType>().Single(t => t.Name == "ETICS 200");
            CompoundStructure structure = type.GetCompoundStructure();
            var layers = structure.GetLayers();
            // Sorted by Order, the result is EPS (1), brick (2), plaster (3); layer names come
            // from the materials the layers point to.
            Assert.Equal(new[] { "EPS", "Brick", "Plaster" }, layers.Select(l => doc.GetElement(l.MaterialId).Name));
            // Widths are converted back from feet to millimetres and rounded to 6 places; the 0.2
            // mm plaster layer is expected to come back as 0.8 mm and not its own width.
            Assert.Equal(new[] { 200.0, 175.0, 0.8 }, layers.Select(l => Math.Round(global::TalriTor.Common.Utils.ConvertToMillimeters(l.Width), 6)));
            Assert.Equal(MaterialFunctionAssignment.Insulation, layers[0].Function);
            // Only the brick has IsCore, and it sits at index 1 after sorting, so the core both
            // starts and ends there.
            Assert.Equal(1, structure.GetFirstCoreLayerIndex());
            Assert.Equal(1, structure.GetLastCoreLayerIndex());
            // Index 0 is the EPS layer, the only one marked IsWrapping.
            Assert.True(structure.ParticipatesInWrapping(0));
            Assert.Equal("Brick with insulation", type.get_Parameter(BuiltInParameter.ALL_MODEL_DESCRIPTION).AsString());
            Assert.Equal(45.5, type.get_Parameter(BuiltInParameter.ALL_MODEL_COST).AsDouble());
            var eps = (Autodesk.Revit.DB.Material)doc.GetElement(layers[0].MaterialId);
            Assert.Equal(240, eps.Color.Red);
            Assert.NotEqual(ElementId.InvalidElementId, eps.ThermalAssetId);
            // The material's surface pattern colour is expected to come from the add-in settings
            // and not from the package's Color element.
            Assert.Equal(global::TalriTor.Properties.Settings.Default.FillSurfaceColor.R, eps.SurfaceForegroundPatternColor.Red);
            // The package-level user data (wind_load = 1) is read back from storage on the wall
            // type itself, not on its materials.
            Assert.Equal("1", new MelroBex.UserData.SolveriaUserData(new torderel.Model.Revit.UserDataStorage(doc).ReadData(type)).GetProperties().GetUniquePropertyValue("wind_load"));
        }

        [Fact]
        public void Reimported_object_family_replaces_the_loaded_one()
        {
            string project = Path.Combine(dir, "project.rvt");
            File.WriteAllText(project, @"{ ""kind"": ""project"", ""elements"": [] }");
            // A unique family name is needed because the .rfa file goes into the shared families
            // folder, where an earlier run's file could otherwise be picked up.
            string name = "Door " + Guid.NewGuid().ToString("N");
            // The name is joined to FamiliesDir with no separator, so that setting must end in
            // one.
            string rfa = Settings.Instance.FamiliesDir + name + ".rfa";
            string xml = Path.Combine(dir, "family.xml");
            App.lang = "en";
            App.mainApp = new App();
            var uiApp = new UIApplication(new Application());
            Document doc = uiApp.Application.OpenDocumentFile(project);
            try
            {
                // The same family is imported twice with different widths; the second pass must
                // replace the first and not add a second family or type.
                foreach (double width in new[] { 2.95, 3.28 })
                {
                    // InvariantCulture keeps the decimal point in the JSON on machines whose
                    // culture writes a comma.
                    File.WriteAllText(rfa, @"{ ""kind"": ""family"", ""familyCategory"": ""OST_Doors"", ""familyParameters"": [ { ""name"": ""Width"", ""storage"": ""Double"", ""value"": " + width.ToString(System.Globalization.CultureInfo.InvariantCulture) + @" } ] }");
                    File.WriteAllText(xml, $"<Family><Name>{name}</Name><File>{name}.rfa</File></Family>");
                    var callback = new Callback();

                    new ElementImportHandler().ImportObjects(uiApp, XmlParser.DeserializeElement<global::TalriTor.Common.Objects.Family>(xml), callback);

                    Assert.Equal(0, callback.Code);
                }
                // Single fails if the second import added a second family of that name.
                var family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == name);
                var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
                // 3.28 is the width from the second file, so the loaded symbol's values come from
                // the reimport.
                Assert.Equal(3.28, symbol.LookupParameter("Width").AsDouble());
            }
            finally
            {
                // The family file sits outside the temporary folder, so it is removed here even
                // when an assertion fails.
                File.Delete(rfa);
            }
        }

        [Fact]
        public void Cadastre_package_draws_the_map_view_and_the_terrain()
        {
            // The SVG origin is 1000 2000, so map coordinates are taken relative to it: point
            // 1010,2010 lands at 10 m, 10 m from the origin.
            Document doc = ImportMap(@"
  <g id=""parcels"" line-style=""Parcel border"" color=""255,0,0"" pen=""3""><path id=""p1"" d=""M1000,2000 1010,2000 1010,2010 Z"" /></g>
  <g id=""paths"" line-style=""Parcel border""><path id=""p2"" d=""M1020,2000 1030,2000 M1030,2010 1020,2010 1020,2020"" /></g>
  <g id=""numbers"" text-style=""Parcel number"" font-family=""Arial"" font-size=""2.5"" font-bold=""true"" color=""0,0,255""><text x=""1005"" y=""2005"">123/4</text></g>
  <g id=""ortho"" transform=""translate(1000 2000) scale(0.5 0.5)""><image xlink:href=""{image}"" width=""40"" height=""20"" /></g>
", terrain: "0,0,300\n10,0,301\n0,10,302\n");

            var all = new FilteredElementCollector(doc).ToElements();
            View map = doc.ActiveView;
            // The import makes a new plan view and activates it; its name starts with BT_.
            Assert.StartsWith("BT_", map.Name);
            // The group's line-style becomes a subcategory of Lines, and the group's color red 255
            // becomes its line colour.
            Category border = doc.Settings.Categories.get_Item(BuiltInCategory.OST_Lines).SubCategories.get_Item("Parcel border");
            Assert.Equal(255, border.LineColor.Red);
            var lines = all.OfType<ModelLine>().ToList();
            // There are six segments in all: p1 gives three (two drawn and one closing back to its
            // start), and p2's two subpaths give one and two; a move does not draw a line.
            Assert.Equal(6, lines.Count);
            Assert.All(lines, l => Assert.Equal("Parcel border", l.LineStyle.Name));
            // A new plan has no work plane: one is made on its level for the lines.
            Assert.All(lines, l => Assert.Equal(map.SketchPlane.Id, l.SketchPlane.Id));
            Assert.Equal(map.GenLevel.Elevation, map.SketchPlane.GetPlane().Origin.Z);
            // p1's closing segment starts at 1010,2010, which is 10 m, 10 m from the origin, or
            // 32.808 ft each way.
            Assert.Contains(lines, l => l.GeometryCurve.GetEndPoint(0).DistanceTo(new XYZ(10 / 0.3048, 10 / 0.3048, 0)) < 1e-6);
            TextNote note = all.OfType<TextNote>().Single();
            Assert.Equal("123/4", note.Text);
            var style = (TextNoteType)doc.GetElement(note.GetTypeId());
            Assert.Equal("Parcel number", style.Name);
            Assert.Equal(1, style.get_Parameter(BuiltInParameter.TEXT_BOLD).AsInteger());
            // The ortho is the only element with an import scale parameter.
            var ortho = all.Single(e => e.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_X) != null);
            // The image is 40 m wide and scaled by 0.5 in its group, so 20 m, or 65.617 ft.
            Assert.Equal(20 / 0.3048, ortho.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_X).AsDouble(), 6);
            var terrain = all.OfType<Autodesk.Revit.DB.Architecture.TopographySurface>().Single();
            // The third terrain line is 0,10,302, so the point's height of 302 m is expected in
            // feet.
            Assert.Equal(302 / 0.3048, terrain.GetPoints()[2].Z, 6);
        }

        /// <summary>Imports a map of the given groups ("{image}" names an ortho image put in the files folder) and the
        /// terrain points, if any, into a new project holding the given elements.</summary>
        private Document ImportMap(string groups, string elements = "", string terrain = null)
        {
            string project = Path.Combine(dir, "project.rvt");
            // The elements text goes in front of the fixed view type and text note type, so a
            // non-empty value must end with a comma, as the theory's ProjectLocation entry does.
            File.WriteAllText(project, @"{ ""kind"": ""project"", ""elements"": [ " + elements + @"
  { ""class"": ""ViewFamilyType"", ""id"": 3, ""name"": ""Floor Plan"", ""viewFamily"": ""FloorPlan"" }, { ""class"": ""TextNoteType"", ""id"": 4, ""name"": ""2.5mm Arial"" } ] }");
            string svg = Path.Combine(dir, "map.svg");
            // A unique image name keeps this file apart from other files in the shared files
            // folder.
            string image = "ortho_" + Guid.NewGuid().ToString("N") + ".png";
            File.WriteAllText(svg, @"<svg xmlns=""http://www.w3.org/2000/svg"" xmlns:xlink=""http://www.w3.org/1999/xlink"" width=""100"" height=""100"" origin=""1000 2000"">" + groups.Replace("{image}", image) + "</svg>");
            // Without terrain text no terrain file is written, and null is passed for its path.
            string txt = terrain == null ? null : Path.Combine(dir, "terrain.txt");
            if (txt != null) File.WriteAllText(txt, terrain);
            // The image is written into FilesDir, where the {image} reference in the SVG points,
            // and deleted again once the import returns or throws.
            File.WriteAllBytes(Settings.Instance.FilesDir + image, new byte[] { 137, 80, 78, 71 });
            App.lang = "en";
            App.mainApp = new App();
            var uiApp = new UIApplication(new Application());
            Document doc = uiApp.Application.OpenDocumentFile(project);
            var callback = new Callback();
            try
            {
                new ElementImportHandler().ImportCadastre(uiApp, svg, txt, new string[0], callback);
            }
            finally
            {
                File.Delete(Settings.Instance.FilesDir + image);
            }
            // The code is checked after the finally block, so the image is gone before any
            // assertion can fail.
            Assert.Equal(0, callback.Code);
            return doc;
        }

        [Fact]
        public void Map_group_with_a_text_and_a_line_style_of_one_name_gets_both()
        {
            // One group names both a line style and a text style "Parcel", so both must be created
            // from the same name.
            Document doc = ImportMap(@"<g line-style=""Parcel"" text-style=""Parcel"" font-size=""2.5"" color=""0,0,0""><path d=""M1000,2000 1010,2000"" /><text x=""1005"" y=""2005"">1</text></g>");

            var all = new FilteredElementCollector(doc).ToElements();
            Assert.Equal("Parcel", doc.GetElement(all.OfType<TextNote>().Single().GetTypeId()).Name);
            // The line's style is expected to be a GraphicsStyle, so the text type of that name
            // must not be used for the line.
            Assert.IsType<GraphicsStyle>(all.OfType<ModelLine>().Single().LineStyle);
        }

        [Theory]
        [InlineData("", "", 0.0)]                                 // no scale: its own size
        [InlineData("scale(1 1) rotate(-30)", "", Math.PI / 6)]   // a negative angle turns it
        [InlineData("scale(1 1)", @"{ ""class"": ""ProjectLocation"", ""id"": 5, ""angle"": 0.5 },", -0.5)] // turned to true north like the lines
        public void Ortho_image_keeps_its_size_without_a_scale_and_turns_by_its_and_the_projects_angle(string transform, string elements, double rotation)
        {
            // translate(1000 2000) puts the image at the SVG origin, so only the extra transform
            // from each case changes its scale and rotation.
            Document doc = ImportMap(@"<g transform=""translate(1000 2000) " + transform + @"""><image xlink:href=""{image}"" width=""40"" height=""20"" /></g>", elements);

            Element ortho = new FilteredElementCollector(doc).ToElements().Single(e => e.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_X) != null);
            // None of the cases scales the image, so it keeps its 40 m width, or 131.234 ft.
            Assert.Equal(40 / 0.3048, ortho.get_Parameter(BuiltInParameter.IMPORT_EXPORT_SCALE_X).AsDouble(), 6);
            // An SVG rotate of -30 is expected as +π/6 radians; the project's location angle of
            // 0.5 is expected as a rotation of -0.5.
            Assert.Equal(rotation, ((LocationPoint)ortho.Location).Rotation, 6);
        }
    }
}
