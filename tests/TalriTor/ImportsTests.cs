/*
 * Drives the Revit add-in's importers against a project read from a JSON project file. Some tests
 * take the whole path, where RevitAddon.ProcessFilesOfDirectory receives a package folder and
 * queues work as an external event. Others call ElementImportHandler directly. Each instance sets
 * Czech, creates a new App, opens project.rvt, and hooks TaskDialog and Application.Idle, so
 * dialogs are answered and message boxes closed while their texts are collected in dialogs and
 * boxes for the assertions. Private members are reached by reflection, and a short random id keeps
 * the element and file names of different tests and runs apart in the shared Settings folders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MelroBex;
using TalriTor;
using TalriTor.Addon;
using TalriTor.Common;
using TalriTor.FamilyCatalog;
using Xunit;
using Detail = TalriTor.Catalogues.Objects.Detail;
using Material = Autodesk.Revit.DB.Material;

namespace Tests.TalriTor
{
    /// <summary>
    /// Catalogue packages as the core hands them over (RevitAddon.ProcessFilesOfDirectory, then the
    /// Revit event) or as RevitAddon passes them on (ElementImportHandler), on a stand-in project.
    /// </summary>
    [Collection("Add-in windows")]
    public class ImportsTests : IDisposable
    {
        /// <summary>
        /// The GUID makes each test instance's working folder unique.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "talritor-imports-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The first 8 hex digits of a GUID, appended to element names and file names.
        /// </summary>
        private readonly string id = Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly List<string> dialogs = new List<string>();
        private readonly List<string> boxes = new List<string>();
        private readonly UIApplication uiApp = new UIApplication(new Autodesk.Revit.ApplicationServices.Application());
        private readonly Document doc;

        public ImportsTests()
        {
            Directory.CreateDirectory(dir);
            // The language is set before App is created.
            App.lang = "cs";
            App.mainApp = new App();
            string project = Path.Combine(dir, "project.rvt");
            // The project holds one level and one floor-plan view, and that view is the active
            // one.
            File.WriteAllText(project, @"{ ""kind"": ""project"", ""activeView"": 2, ""elements"": [
  { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"", ""elevation"": 0.0 }, { ""class"": ""View"", ""id"": 2, ""name"": ""Level 1"", ""viewType"": ""FloorPlan"" } ] }");
            doc = uiApp.Application.OpenDocumentFile(project);
            System.Windows.Forms.Application.Idle += CloseMessageBoxes;
            // Records each dialog's main instruction and content. It answers Yes whenever the
            // dialog offers Yes, and Close otherwise, so questions such as "material exists" are
            // accepted.
            TaskDialog.Hook = d => { dialogs.Add(d.MainInstruction + " " + d.MainContent); return d.CommonButtons.HasFlag(TaskDialogCommonButtons.Yes) ? TaskDialogResult.Yes : TaskDialogResult.Close; };
        }

        public void Dispose()
        {
            System.Windows.Forms.Application.Idle -= CloseMessageBoxes;
            TaskDialog.Hook = null;
            // Clears the static hooks and the event dispatcher so that tests running after this
            // one start without them.
            ExternalEvent.Dispatcher = null;
            Directory.Delete(dir, true);
        }

        /// <summary>Closes the message boxes the importers show (keeping their titles), so none blocks a test.</summary>
        private void CloseMessageBoxes(object sender, EventArgs e)
        {
            // Message boxes are found by a type name containing "MessageBox". ToList copies the
            // matches first, because closing a form changes OpenForms during the loop.
            foreach (Form box in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name.Contains("MessageBox")).ToList())
            {
                boxes.Add(box.Text);
                box.Close();
            }
        }

        /// <summary>A core completion id whose result lands in code and message.</summary>
        private StringCompletedCallback Callback(Action<int, string> done)
        {
            // NewCompletable is a private static method of the core. It registers the delegate and
            // returns the int completion id that StringCompletedCallback wraps. The third string
            // of the delegate is dropped.
            MethodInfo newCompletable = typeof(MelroBex.Addon).Assembly.GetType("MelroBex.SolveriaCommon").GetMethod("NewCompletable", BindingFlags.Static | BindingFlags.NonPublic);
            return new StringCompletedCallback((int)newCompletable.Invoke(null, new object[] { new Action<int, string, string>((c, m, unused) => done(c, m)) }));
        }

        /// <summary>
        /// CallerFilePath fills in this source file's path at compile time, so resources can be
        /// found relative to the test sources.
        /// </summary>
        private static string SourceDir([System.Runtime.CompilerServices.CallerFilePath] string file = "") => Path.GetDirectoryName(file);

        /// <summary>Writes a file of the package folder.</summary>
        private string Write(string name, string text)
        {
            Directory.CreateDirectory(Path.Combine(dir, "package"));
            File.WriteAllText(Path.Combine(dir, "package", name), text);
            return Path.Combine(dir, "package", name);
        }

        /// <summary>Hands the package folder to the add-in as the core does and runs the Revit event here.</summary>
        private Tuple<int, string> Process(MelroBex.Addon.AddonCommand catalogue)
        {
            // Every call works on the same package folder, so files written by an earlier pass are
            // still there.
            string package = Path.Combine(dir, "package");
            Directory.CreateDirectory(package);
            RevitEventTests.EnsureInitialized();
            var queued = new List<Action>();
            // External events are collected in a list instead of running at once, so they can be
            // run below after the UIApplication is set.
            ExternalEvent.Dispatcher = queued.Add;
            var addon = new RevitAddon(Path.Combine(dir, "config.ini"));
            // The catalogue field is set by reflection because no catalogue window is open. It may
            // be null, which one test uses.
            typeof(RevitAddon).GetField("catalogue", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(addon, catalogue);
            typeof(RevitAddon).GetField("elementHandler", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(addon, new ElementImportHandler());
            Tuple<int, string> result = null;
            typeof(RevitAddon).GetMethod("ProcessFilesOfDirectory", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(addon, new object[] { package, Callback((c, m) => result = Tuple.Create(c, m)) });
            ExternalEvent.Application = uiApp;
            // The queued events run synchronously on this thread, so result is set by the time it
            // is returned, or stays null if nothing completed.
            queued.ForEach(a => a());
            return result;
        }

        [Fact]
        public void Material_package_creates_the_material_and_a_second_one_updates_it_after_asking()
        {
            string name = "Brick " + id;
            // The source project holds the appearance asset and fill pattern that the material's
            // Appearance and CutPattern name as their Placeholder.
            Write("source.rvt", @"{ ""kind"": ""project"", ""elements"": [
  { ""class"": ""AppearanceAssetElement"", ""id"": 10, ""name"": ""Placeholder"" }, { ""class"": ""FillPatternElement"", ""id"": 11, ""name"": ""Hatch placeholder"" } ] }");
            // In the format, {0} is the red channel, {1} appears in the cost, the conductivity
            // "0.{1}" and the parameter value "A{1}". With 180 and 5 that gives red 180,
            // conductivity 0.5 and parameter A5.
            string xml = @"<Material><Name>" + name + @"</Name><Guid>4c1e0f3a-6b8d-4e2f-9a7c-1d2e3f4a5b6c</Guid><Manufacturer>Acme</Manufacturer><Class>Masonry</Class><Cost>{1}</Cost>
  <Appearance><Name>" + name + @"</Name><Placeholder>Placeholder</Placeholder><File>source.rvt</File></Appearance>
  <Color R=""{0}"" G=""40"" B=""30"" /><CutPattern><Name>Brick hatch " + id + @"</Name><Placeholder>Hatch placeholder</Placeholder><File>source.rvt</File></CutPattern>
  <ThermalProperties><Name>" + name + @" thermal</Name><ThermalConductivity>0.{1}</ThermalConductivity></ThermalProperties>
  <Parameters><Parameter Group=""-5000131""><Name>Fire class " + id + @"</Name><IsShared>true</IsShared><Guid>7d5a3b1c-2e4f-4a6b-8c9d-" + id + @"0000</Guid><Value>A{1}</Value><ParameterType>1</ParameterType><IsInstance>true</IsInstance></Parameter></Parameters>
  <SolveRiaUserData><XMLProperties><Property Name=""fire_class"">A1</Property></XMLProperties></SolveRiaUserData></Material>";
            Write("material.xml", string.Format(xml, 180, 5));

            // A clean import completes with code 0 and an empty message and shows no message box.
            Assert.Equal(Tuple.Create(0, ""), Process(MelroBex.Addon.AddonCommand.KBimTool_Materials));
            Assert.Empty(boxes);

            Material material = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>().Single(m => m.Name == name);
            Assert.Equal(180, material.Color.Red);
            // The appearance asset and cut pattern copied from the placeholders carry the names
            // from the XML.
            Assert.Equal(name, doc.GetElement(material.AppearanceAssetId).Name);
            Assert.Equal("Brick hatch " + id, doc.GetElement(material.CutForegroundPatternId).Name);
            Assert.Equal("Acme", material.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            Assert.Equal("A5", material.LookupParameter("Fire class " + id).AsString());
            // The thermal asset stores conductivity in internal units. Converting back to W/(m·K)
            // gives 0.5 to six decimals.
            Assert.Equal(0.5, UnitUtils.ConvertFromInternalUnits(((PropertySetElement)doc.GetElement(material.ThermalAssetId)).GetThermalAsset().ThermalConductivity, DisplayUnitType.DUT_WATTS_PER_METER_KELVIN), 6);
            // The user data is stored on the material itself and read back through
            // UserDataStorage.
            Assert.Equal("A1", new MelroBex.UserData.SolveriaUserData(new torderel.Model.Revit.UserDataStorage(doc).ReadData(material)).GetProperties().GetUniquePropertyValue("fire_class"));

            // Again with other values: the user is asked (answered Yes here) and the material updated.
            Write("source.rvt", @"{ ""kind"": ""project"", ""elements"": [ { ""class"": ""AppearanceAssetElement"", ""id"": 10, ""name"": ""Placeholder"" }, { ""class"": ""FillPatternElement"", ""id"": 11, ""name"": ""Hatch placeholder"" } ] }");
            // The second pass uses 90 and 7, giving red 90 and parameter value A7.
            Write("material.xml", string.Format(xml, 90, 7));
            Assert.Equal(0, Process(MelroBex.Addon.AddonCommand.KBimTool_Materials).Item1);

            // The Yes answer comes from the TaskDialog hook. The recorded text must start with the
            // localized MsgMaterialExists text for this name.
            Assert.Contains(dialogs, d => d.StartsWith(LocalizedStrings.Get("MsgMaterialExists", name)));
            Assert.Equal(90, new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>().Single(m => m.Name == name).Color.Red);
            // The material object from the first pass sees A7, so the existing element was updated
            // rather than replaced.
            Assert.Equal("A7", material.LookupParameter("Fire class " + id).AsString());
        }

        [Theory]
        [InlineData("<Name>Stone {0}</Name><Guid>stone-{0}</Guid>")] // its catalogue id cannot be stored
        [InlineData("<Name>Brick [{0}]</Name>")] // a name Revit refuses
        public void Material_that_cannot_be_created_or_tagged_shows_the_error_and_completes(string content)
        {
            // Both variants still complete with code 0, and they show exactly one message box,
            // titled with the localized Error text.
            Write("material.xml", "<Material>" + string.Format(content, id) + "</Material>");

            Assert.Equal(0, Process(MelroBex.Addon.AddonCommand.KBimTool_Materials).Item1);
            Assert.Equal(new[] { LocalizedStrings.Error }, boxes);
        }

        [Fact]
        public void Material_with_a_surface_pattern_only_closes_the_pattern_project()
        {
            Write("source.rvt", @"{ ""kind"": ""project"", ""elements"": [ { ""class"": ""FillPatternElement"", ""id"": 11, ""name"": ""Hatch placeholder"" } ] }");
            Write("material.xml", $"<Material><Name>Tile {id}</Name><SurfacePattern><Name>Tile hatch {id}</Name><Placeholder>Hatch placeholder</Placeholder><File>source.rvt</File></SurfacePattern></Material>");

            Assert.Equal(0, Process(MelroBex.Addon.AddonCommand.KBimTool_Materials).Item1);
            // The source project is opened only to copy the pattern, and afterwards only the
            // test's own project is open.
            Assert.Equal(new[] { doc }, uiApp.Application.Documents.Cast<Document>());
        }

        [Fact]
        public void Jpg_texture_of_a_material_package_goes_to_the_texture_folder()
        {
            Write("material.xml", $"<Material><Name>Plaster {id}</Name></Material>");
            // The jpg shares the package with the XML, and the import is expected to copy it to
            // TextureDir.
            Write("plaster" + id + ".jpg", "jpg");
            try
            {
                Assert.Equal(0, Process(MelroBex.Addon.AddonCommand.KBimTool_Materials).Item1);
                Assert.True(File.Exists(Settings.Instance.TextureDir + "plaster" + id + ".jpg"));
            }
            finally
            {
                // The cleanup deletes the file from both TextureDir and FilesDir, so no copy is
                // left whichever folder it went to.
                File.Delete(Settings.Instance.TextureDir + "plaster" + id + ".jpg");
                File.Delete(Settings.Instance.FilesDir + "plaster" + id + ".jpg");
            }
        }

        [Fact]
        public void Remembered_proxy_login_is_offered_next_time_but_its_password_not_stored_as_typed()
        {
            // The proxy fields of the persisted settings are changed by the import and restored in
            // the finally block.
            var settings = global::TalriTor.Properties.Settings.Default;
            MethodInfo ask = typeof(RevitAddon).GetMethod("GetCredentialsForRealm", BindingFlags.Instance | BindingFlags.NonPublic);
            MethodInfo newCompletable = typeof(MelroBex.Addon).Assembly.GetType("MelroBex.SolveriaCommon").GetMethod("NewCompletable", BindingFlags.Static | BindingFlags.NonPublic);
            var logins = new List<string>();
            int forms = 0;
            // Runs on Application.Idle. It fills every ProxyLoginForm that is still unanswered
            // with a user, a password and the remember box ticked, then sets DialogResult to OK,
            // which ends the modal dialog.
            EventHandler fill = (s, e) =>
            {
                foreach (var form in System.Windows.Forms.Application.OpenForms.OfType<global::TalriTor.Catalogues.Forms.ProxyLoginForm>().Where(f => f.DialogResult == DialogResult.None).ToList())
                {
                    forms++;
                    form.Controls.OfType<TextBox>().First().Text = "eva";
                    form.Controls.OfType<TextBox>().Last().Text = "secret" + id;
                    form.Controls.OfType<CheckBox>().Single().Checked = true;
                    form.DialogResult = DialogResult.OK;
                }
            };
            System.Windows.Forms.Application.Idle += fill;
            try
            {
                // Two attempts, each with a new RevitAddon, so the second can only rely on what
                // the first saved. Each completion adds "user:password" to logins.
                for (int attempt = 0; attempt < 2; attempt++)
                    ask.Invoke(new RevitAddon(Path.Combine(dir, "config.ini")), new object[] { "http://proxy:3128", true, "", 0,
                        new StringsCompletedCallback((int)newCompletable.Invoke(null, new object[] { new Action<int, string, string>((c, user, password) => logins.Add(user + ":" + password)) })) });

                // Only the first attempt shows the form. Both attempts still hand over the
                // password exactly as typed, while the saved ProxyPassword does not contain the
                // typed text.
                Assert.Equal(1, forms);
                Assert.Equal(new[] { "eva:secret" + id, "eva:secret" + id }, logins);
                Assert.DoesNotContain("secret", settings.ProxyPassword);
            }
            finally
            {
                System.Windows.Forms.Application.Idle -= fill;
                // Clears and saves the proxy settings so the remembered login does not carry over
                // to other tests.
                settings.ProxyAddress = settings.ProxyUsername = settings.ProxyPassword = "";
                settings.Save();
            }
        }

        [Fact]
        public void Packages_for_no_open_or_an_unhandled_catalogue_complete_with_an_error()
        {
            // No open catalogue and an unhandled one (WindLoad) both complete with Not_supported.
            Assert.Equal((int)AddonError.Not_supported, Process(null).Item1);
            Assert.Equal((int)AddonError.Not_supported, Process(MelroBex.Addon.AddonCommand.KBimTool_WindLoad).Item1);
            // A package without the XML its catalogue needs fails with the code's own message.
            var missing = Process(MelroBex.Addon.AddonCommand.KBimTool_Sandwiches);
            Assert.Equal((int)AddonError.Invalid_format, missing.Item1);
            Assert.Equal(LocalizedStrings.Get("ErrFileNotFound", ""), missing.Item2);
        }

        [Fact]
        public void Sandwich_with_a_structure_layer_outside_its_core_is_refused_with_the_layer_named()
        {
            string name = "Bad wall " + id;
            // The core layer is the second one, and the first layer lies outside it, which the
            // compound structure rejects.
            string xml = Write("sandwich.xml", $@"<Sandwich><Name>{name}</Name><SandwichType>1</SandwichType><Files /><Layers>
  <Layer><Order>1</Order><Width>100</Width><Priority>1</Priority><Material><Name>Concrete {id}</Name></Material></Layer>
  <Layer><Order>2</Order><Width>50</Width><Priority>1</Priority><IsCore>true</IsCore><Material><Name>Brick {id}</Name></Material></Layer></Layers></Sandwich>");
            Tuple<int, string> result = null;
            new ElementImportHandler().ImportSandwich(uiApp, XmlParser.DeserializeElement<global::TalriTor.Common.Objects.Sandwich>(xml), Callback((c, m) => result = Tuple.Create(c, m)));

            Assert.NotEqual(0, result.Item1);
            // The message names the offending layer's material before the error value. Trim allows
            // for whitespace around the message.
            Assert.Equal($"Concrete {id}: {CompoundStructureError.CoreLayerOutsideCore}", result.Item2.Trim());
            Assert.Equal(new[] { LocalizedStrings.Error }, boxes);
            // The import stops before creating a wall type with the sandwich's name.
            Assert.DoesNotContain(new FilteredElementCollector(doc).OfClass(typeof(WallType)).ToElements(), t => t.Name == name);
        }

        [Fact]
        public void Progress_form_closed_by_an_importer_is_not_handed_to_the_next_one()
        {
            var addon = new RevitAddon(Path.Combine(dir, "config.ini"));
            // The addon is placed in App's private field so that App.mainApp.GetProgress can use
            // its progress window. A download phase is started on a window created with no owner
            // handle.
            typeof(App).GetField("addon", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(App.mainApp, addon);
            var window = (MelroBex.ProgressWindow)typeof(RevitAddon).GetMethod("CreateProgressWindow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(addon, new object[] { IntPtr.Zero });
            typeof(global::TalriTor.Addon.ProgressWindow).GetMethod("NewPhase", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(window, new object[] { "Download" });

            // The first importer's progress form is closed. The next GetProgress must hand out a
            // live, visible form, not the disposed one.
            App.mainApp.GetProgress("Material {0}", 3).CloseForm();
            ProgressForm next = App.mainApp.GetProgress("Sandwich {0}", 3);

            Assert.False(next.IsDisposed);
            Assert.True(next.Visible);
            next.CloseForm();
        }

        [Fact]
        public void Palette_colour_is_copied_from_its_project_under_the_catalogue_name()
        {
            string name = "RAL 3000 " + id;
            string rvt = Settings.Instance.FilesDir + "ral" + id + ".rvt";
            // The palette project holds a material named RAL that uses appearance asset 10.
            File.WriteAllText(rvt, @"{ ""kind"": ""project"", ""elements"": [ { ""class"": ""AppearanceAssetElement"", ""id"": 10, ""name"": ""RAL"" },
  { ""class"": ""Material"", ""id"": 11, ""name"": ""RAL"", ""color"": [1, 1, 1], ""appearance"": 10 } ] }");
            // Placeholder names the material to copy from, File the project in FilesDir, and Color
            // the RGB 175, 43, 30 to apply.
            string xml = Write("ral.xml", $"<Material><Name>{name}</Name><Placeholder>RAL</Placeholder><File>ral{id}.rvt</File><Manufacturer>RAL</Manufacturer><Color R=\"175\" G=\"43\" B=\"30\" /></Material>");
            int? code = null;

            new ElementImportHandler().ImportRALs(uiApp, XmlParser.DeserializeElement<global::TalriTor.Common.Objects.Material>(xml), Callback((c, m) => code = c));

            Assert.Equal(0, code);
            // The copy carries the catalogue name, colour and manufacturer, and its appearance
            // asset is renamed after it. Both the palette project and the XML are deleted
            // afterwards.
            Material material = new FilteredElementCollector(doc).OfClass(typeof(Material)).Cast<Material>().Single(m => m.Name == name);
            Assert.Equal(175, material.Color.Red);
            Assert.Equal("RAL", material.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            Assert.Equal(name, doc.GetElement(material.AppearanceAssetId).Name);
            Assert.False(File.Exists(rvt) || File.Exists(xml));
        }

        [Fact]
        public void Detail_package_becomes_a_detail_family_offered_for_placement()
        {
            string template = Settings.Instance.ResourceVersionDir + Settings.Instance.DetailTemplateName;
            Directory.CreateDirectory(Path.GetDirectoryName(template));
            // The detail family template is copied from the add-in's 2020 resources next to the
            // test sources into the folder Settings points at.
            File.Copy(Path.Combine(SourceDir(), "..", "..", "TalriTor", "Resources", "2020", "BT_detail_template.rft"), template, true);
            string dwg = Settings.Instance.FilesDir + "detail" + id + ".dwg";
            // Two LAYER lines give the drawing content that the import places into the family.
            File.WriteAllText(dwg, "LAYER Insulation\nLAYER Anchors\n");
            string xml = Write("detail.xml", $"<Detail><Name>ETICS corner {id}</Name><File>detail{id}.dwg</File><Manufacturer>Acme</Manufacturer><Cost>12.5</Cost><Comments>Glued only</Comments></Detail>");
            int? code = null;

            new ElementImportHandler().ImportDetail(uiApp, XmlParser.DeserializeElement<Detail>(xml), Callback((c, m) => code = c));

            Assert.Equal(0, code);
            Assert.Empty(dialogs);
            // The family takes the detail's name and the detail-components category. Its single
            // type gets manufacturer, cost as the double 12.5, and the comments as type comments.
            Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == "ETICS corner " + id);
            Assert.Equal((int)BuiltInCategory.OST_DetailComponents, family.FamilyCategory.Id.IntegerValue);
            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            Assert.Equal("Acme", symbol.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
            Assert.Equal(12.5, symbol.get_Parameter(BuiltInParameter.ALL_MODEL_COST).AsDouble());
            Assert.Equal("Glued only", symbol.get_Parameter(BuiltInParameter.ALL_MODEL_TYPE_COMMENTS).AsString());
            // The new type is offered for placement in the active UI document.
            Assert.Equal(symbol.Id, uiApp.ActiveUIDocument.PlacementRequest);
            // The drawing, the XML and the intermediate .rfa in FilesDir are all removed after
            // loading.
            Assert.False(File.Exists(dwg) || File.Exists(xml) || File.Exists(Settings.Instance.FilesDir + "ETICS corner " + id + ".rfa"));
        }

        [Fact]
        public void Object_whose_material_project_is_missing_is_not_loaded_nor_reported_as_created()
        {
            string name = "Door " + id;
            // The door family has an ElementId parameter Leaf that the import sets to the
            // material, but walnut's project file is never written.
            File.WriteAllText(Settings.Instance.FamiliesDir + name + ".rfa", @"{ ""kind"": ""family"", ""familyCategory"": ""OST_Doors"", ""familyParameters"": [ { ""name"": ""Leaf"", ""storage"": ""ElementId"", ""value"": -1 } ] }");
            string xml = Write("family.xml", $"<Family><Name>{name}</Name><File>{name}.rfa</File><MaterialParameter>Leaf</MaterialParameter><Material><Name>Walnut</Name><File>walnut{id}.rvt</File></Material></Family>");
            int? code = null;
            global::TalriTor.Properties.Settings.Default.ObjectInsert = false;

            new ElementImportHandler().ImportObjects(uiApp, XmlParser.DeserializeElement<global::TalriTor.Common.Objects.Family>(xml), Callback((c, m) => code = c));

            // The missing material shows one Error box, yet the import completes with code 0, asks
            // nothing, and does not load the family.
            Assert.Equal(new[] { LocalizedStrings.Error }, boxes);
            Assert.Equal(0, code);
            Assert.Empty(dialogs);
            Assert.DoesNotContain(new FilteredElementCollector(doc).OfClass(typeof(Family)).ToElements(), f => f.Name == name);
        }

        [Fact]
        public void Object_types_left_out_in_the_type_catalogue_are_removed_unless_placed()
        {
            string name = "Window " + id;
            File.WriteAllText(Settings.Instance.FamiliesDir + name + ".rfa", @"{ ""kind"": ""family"", ""familyCategory"": ""OST_Windows"", ""familyParameters"": [ { ""name"": ""Width"", ""storage"": ""Double"", ""value"": 1.0 } ] }");
            // The type catalogue's header declares Width as a length in millimetres, followed by
            // three types named by size.
            File.WriteAllText(Settings.Instance.FamiliesDir + name + ".txt", ",Width##LENGTH##MILLIMETERS\n600 x 900,600\n900 x 1200,900\n1200 x 1500,1200\n");
            string xml = Write("family.xml", $"<Family><Name>{name}</Name><File>{name}.rfa</File><Txt>{name}.txt</Txt></Family>");
            int? code = null;
            EventHandler choose = null;
            // Unsubscribes itself once the TypeForm is visible, so it acts only once. It selects
            // only row 1, the second type "900 x 1200", and clicks Import.
            choose = (s, e) =>
            {
                TypeForm form = System.Windows.Forms.Application.OpenForms.OfType<TypeForm>().FirstOrDefault();
                if (form == null || !form.Visible) return;
                System.Windows.Forms.Application.Idle -= choose;
                var grid = (DataGridView)form.Controls["familyTypesDgv"];
                grid.ClearSelection();
                grid.Rows[1].Selected = true;
                ((Button)form.Controls["btnImport"]).PerformClick();
            };
            System.Windows.Forms.Application.Idle += choose;

            new ElementImportHandler().ImportObjects(uiApp, XmlParser.DeserializeElement<global::TalriTor.Common.Objects.Family>(xml), Callback((c, m) => code = c));

            Assert.Equal(0, code);
            Family family = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Single(f => f.Name == name);
            // Only the chosen type is left in the family. Its Width of 900 mm is stored in feet,
            // so 900 / 304.8 is compared to six decimals.
            var symbol = (FamilySymbol)doc.GetElement(family.GetFamilySymbolIds().Single());
            Assert.Equal("900 x 1200", symbol.Name);
            Assert.Equal(900 / 304.8, symbol.LookupParameter("Width").AsDouble(), 6);
        }
    }
}
