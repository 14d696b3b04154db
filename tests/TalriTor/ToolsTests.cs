/*
 * Runs the project and family tools through their commands and updaters on documents built from
 * inline JSON, then reopens saved copies to check what was stored. Modal windows are driven from
 * the WinForms Idle event, which takes a queue of steps: each step names the kind of form it
 * expects and what to do with it. TaskDialogs are answered through a hook and message boxes
 * through queued steps, and both record their text in one list. Registered add-in apps, hooks and
 * the temporary folder belong to the instance and are undone in Dispose. A final test calls the
 * update-package handling by reflection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using TalriTor;
using TalriTor.Addon;
using TalriTor.Common;
using TalriTor.DoorOrientation;
using TalriTor.LayersTag;
using TalriTor.Tools.Project.Setting;
using TalriTor.Tools.Project.WindowSill;
using TalriTor.UnitConverter;
using Xunit;
using Form = System.Windows.Forms.Form;
using Settings = TalriTor.Common.Settings;
using UserSettings = TalriTor.Properties.Settings;

namespace Tests.TalriTor
{
    /// <summary>
    /// The project and family tools (door orientation, layers tag, unit converter, settings and window
    /// sill) through their commands and updaters on stand-in documents, and the update package that
    /// leads to the updater at shutdown.
    /// </summary>
    [Collection("Add-in windows")]
    public class ToolsTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder, which
        /// Dispose deletes.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "talritor-tools-" + Guid.NewGuid().ToString("N"));
        private readonly Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();
        private readonly UIApplication uiApp;
        private readonly UIControlledApplication controlled;
        /// <summary>
        /// Holds TaskDialog main instructions and message box texts in the order they were shown.
        /// </summary>
        private readonly List<string> dialogs = new List<string>();
        /// <summary>
        /// Each entry pairs a test for which form it is meant for with the action to run on that
        /// form. Steps run strictly in queue order.
        /// </summary>
        private readonly Queue<Tuple<Func<Form, bool>, Action<Form>>> steps = new Queue<Tuple<Func<Form, bool>, Action<Form>>>();
        /// <summary>
        /// Apps registered by Open, kept so Dispose can unregister their updaters.
        /// </summary>
        private readonly List<IApp> apps = new List<IApp>();

        public ToolsTests()
        {
            Directory.CreateDirectory(dir);
            // The add-in's start makes its AppData folder (through the texture folder).
            Directory.CreateDirectory(global::TalriTor.Common.Settings.Instance.TextureDir);
            // Fixes the add-in language so the localized strings the asserts compare do not depend
            // on the machine.
            App.lang = "en";
            uiApp = new UIApplication(app);
            controlled = new UIControlledApplication(app, new AddInId(Guid.NewGuid()));
            // Every TaskDialog is closed at once and its main instruction recorded, so none of
            // them blocks the test thread.
            TaskDialog.Hook = d => { dialogs.Add(d.MainInstruction); return TaskDialogResult.Close; };
            // Idle fires while a modal dialog's message loop waits, which is when Drive can act on
            // that dialog.
            System.Windows.Forms.Application.Idle += Drive;
        }

        public void Dispose()
        {
            System.Windows.Forms.Application.Idle -= Drive;
            // Unregisters every updater a test registered, so none of them reacts in the next
            // test's documents.
            apps.ForEach(a => a.UnregisterApp(controlled));
            TaskDialog.Hook = null;
            Selection.PickHook = null;
            Directory.Delete(dir, true);
        }

        /// <summary>Runs the next step on the open window it is meant for (dialogs are modal, so this comes from their loop).
        /// A dialog the last step closed still runs its loop until its ShowDialog returns: nothing runs until then.</summary>
        private void Drive(object sender, EventArgs e)
        {
            // Waits while the form acted on last is modal and already hidden, because its
            // ShowDialog has not yet returned. Acting on the next form before then would run
            // inside a loop that is closing.
            if (steps.Count == 0 || (acted != null && acted.Modal && !acted.Visible)) return;
            // Takes the most recently opened visible form that the next step accepts. A form that
            // does not match leaves the step queued for a later Idle.
            Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible && steps.Peek().Item1(f));
            if (form != null)
            {
                acted = form;
                steps.Dequeue().Item2(form);
            }
        }

        private Form acted;

        /// <summary>
        /// Queues a step that matches any form of type T, including subclasses, and casts it for
        /// the action.
        /// </summary>
        private void Step<T>(Action<T> action) where T : Form => steps.Enqueue(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f is T, f => action((T)f)));

        /// <summary>Answers the next message box with the button and keeps its text.</summary>
        private void Answer(string button) => steps.Enqueue(Tuple.Create<Func<Form, bool>, Action<Form>>(f => f.GetType().Name.Contains("MessageBox"), f =>
        {
            // The text is gathered as all private string fields of the message box form, joined
            // with "|", so callers check it with Contains or StartsWith.
            dialogs.Add(string.Join("|", f.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(string)).Select(x => (string)x.GetValue(f))));
            // Compares the button text without its & mnemonic marker. First throws if no button
            // matches, which fails the test from inside the dialog.
            All(f).OfType<Button>().First(b => b.Text.Replace("&", "") == button).PerformClick();
        }));

        /// <summary>
        /// Returns every descendant control depth-first, each parent before its children.
        /// </summary>
        private static IEnumerable<Control> All(Control c) => c.Controls.Cast<Control>().SelectMany(x => new[] { x }.Concat(All(x)));

        /// <summary>
        /// Searches all children. Single throws when the name is missing or appears more than once.
        /// </summary>
        private static T Find<T>(Form form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();

        /// <summary>
        /// The apps are registered before the document opens, so their updaters already exist for
        /// it.
        /// </summary>
        private Document Open(string name, string json, params IApp[] register)
        {
            foreach (IApp a in register)
            {
                a.RegisterApp(controlled);
                apps.Add(a);
            }
            // The JSON text is the document's content. The file name only sets its path and its
            // project or family extension.
            File.WriteAllText(Path.Combine(dir, name), json);
            return app.OpenDocumentFile(Path.Combine(dir, name));
        }

        private Document SaveAndReopen(Document doc)
        {
            // A fresh name with the same extension keeps a family a family. Closing without saving
            // and reopening makes the later asserts read what was stored.
            string path = Path.Combine(dir, "saved-" + Guid.NewGuid().ToString("N") + Path.GetExtension(doc.PathName));
            doc.SaveAs(path);
            doc.Close(false);
            return app.OpenDocumentFile(path);
        }

        private Result Run(IExternalCommand command)
        {
            string message = "";
            // The message starts empty and is not read afterward. An empty ElementSet is passed as
            // the elements argument.
            return command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
        }

        /// <summary>
        /// Updaters react to changes made inside a committed transaction, so the asserts that
        /// follow see what they wrote.
        /// </summary>
        private static void Change(Document doc, Action change)
        {
            using (var t = new Transaction(doc, "test change"))
            {
                t.Start();
                change();
                t.Commit();
            }
        }

        // ---- door orientation ----

        private const string Doors = @"{ ""kind"": ""project"", ""activeView"": 2, ""elements"": [
  { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"", ""elevation"": 0.0 }, { ""class"": ""View"", ""id"": 2, ""name"": ""Level 1"", ""viewType"": ""FloorPlan"" },
  { ""class"": ""Family"", ""id"": 30, ""name"": ""Door A"", ""content"": { ""kind"": ""family"", ""familyCategory"": ""OST_Doors"" } },
  { ""class"": ""FamilySymbol"", ""id"": 31, ""name"": ""Door A 900"", ""category"": ""OST_Doors"", ""family"": 30, ""active"": true },
  { ""class"": ""Family"", ""id"": 32, ""name"": ""Door B"", ""content"": { ""kind"": ""family"", ""familyCategory"": ""OST_Doors"" } },
  { ""class"": ""FamilySymbol"", ""id"": 33, ""name"": ""Door B 800"", ""category"": ""OST_Doors"", ""family"": 32, ""active"": true },
  { ""class"": ""FamilyInstance"", ""id"": 40, ""category"": ""OST_Doors"", ""type"": 31, ""point"": [1, 0, 0] },
  { ""class"": ""FamilyInstance"", ""id"": 41, ""category"": ""OST_Doors"", ""type"": 33, ""point"": [5, 0, 0] },
  { ""class"": ""FamilyInstance"", ""id"": 42, ""category"": ""OST_Doors"", ""type"": 33, ""point"": [9, 0, 0], ""mirrored"": true } ] }";

        /// <summary>
        /// Reads the door parameter by the GUID from Settings. Gives null when the element has no
        /// such parameter.
        /// </summary>
        private static string Orientation(Document doc, int id) => doc.GetElement(new ElementId(id)).get_Parameter(Settings.Instance.DoorParameterGuid)?.AsString();

        [Fact]
        public void Door_dialog_saves_the_settings_and_writes_every_doors_orientation()
        {
            Document doc = Open("doors.rvt", Doors, new AppDoorOrientation());
            // The steps queue the whole conversation before Run, because the command's dialogs
            // block the thread that would otherwise queue them.
            Step<DoorForm>(f =>
            {
                Find<TextBox>(f, "txtLeftSwing").Text = "LEFT";
                Find<TextBox>(f, "txtRightSwing").Text = "RIGHT";
                Find<RadioButton>(f, "rdVar1").Checked = true;
                Find<Button>(f, "btnAddExc").PerformClick();
            });
            Step<ElementForm>(f =>
            {
                // Picks the row whose second column is the family name "Door A", family id 30.
                Find<ListView>(f, "lvElements").Items.Cast<ListViewItem>().Single(i => i.SubItems[1].Text == "Door A").Selected = true;
                Find<Button>(f, "btnSelect").PerformClick();
            });
            Step<DoorForm>(f => Find<Button>(f, "btnSave").PerformClick());
            // Answers the message box that follows the save with "Yes".
            Answer("Yes");

            Assert.Equal(Result.Succeeded, Run(new CmdDoorOrientation()));

            // An empty queue proves that each expected window appeared and was acted on.
            Assert.Empty(steps);
            doc = SaveAndReopen(doc);
            // Doors open to the bottom: a mirrored door is a left one, and a family listed as an exception turns it round.
            Assert.Equal("LEFT", Orientation(doc, 40));
            // Door 40 is family 30, listed as an exception, so it flips to LEFT. Door 41 is family
            // 32, unmirrored, so RIGHT. Door 42 is mirrored, so LEFT.
            Assert.Equal("RIGHT", Orientation(doc, 41));
            Assert.Equal("LEFT", Orientation(doc, 42));
            // Only family 30 is stored as reversed.
            Assert.Equal(new[] { 30 }, new InfoGenerator().GetDoorReversedData(doc).Select(i => i.IntegerValue));
        }

        [Fact]
        public void Door_updater_writes_added_and_moved_doors_and_opening_keeps_the_stored_settings()
        {
            UserSettings.Default.LeftOrientation = "L";
            UserSettings.Default.RightOrientation = "R";
            Document doc = Open("doors.rvt", Doors, new AppDoorOrientation());
            // Stores family 32 as the exception, with doors opening to the top.
            new InfoGenerator().SetDoorData(doc, new[] { new ElementId(32) }, DoorCreated.SwingTop);
            doc = SaveAndReopen(doc);
            Assert.Equal(DoorCreated.SwingTop, new InfoGenerator().GetDoorCreatedData(doc));

            FamilyInstance added = null;
            Change(doc, () =>
            {
                // Moving door 41 and adding a new instance of type 31 give the updater one
                // modified and one added door in the same commit.
                ElementTransformUtils.MoveElement(doc, new ElementId(41), new XYZ(1, 0, 0));
                added = doc.Create.NewFamilyInstance(new XYZ(12, 0, 0), (FamilySymbol)doc.GetElement(new ElementId(31)), Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
            });

            // Doors open to the top: an unmirrored door is a left one, unless its family is an exception.
            Assert.Equal("L", Orientation(doc, added.Id.IntegerValue));
            // Door 41 is unmirrored and its family is the exception, so L turns into R.
            Assert.Equal("R", Orientation(doc, 41));
            // Door 42 was not touched, so it has no value: the updater writes only the doors of
            // the commit.
            Assert.True(string.IsNullOrEmpty(Orientation(doc, 42)));

            // Without stored door settings the updater makes them in the transaction it runs in.
            Change(doc, () => doc.Delete(new FilteredElementCollector(doc).OfClass(typeof(Autodesk.Revit.DB.ExtensibleStorage.DataStorage)).FirstElementId()));
            Change(doc, () => ElementTransformUtils.MoveElement(doc, new ElementId(40), new XYZ(1, 0, 0)));
            // Door 40 is unmirrored and gets R, as the bottom-opening rule gives, with no
            // exception applied.
            Assert.Equal("R", Orientation(doc, 40));
        }

        [Fact]
        public void Door_dialog_without_a_chosen_family_adds_no_exception()
        {
            Document doc = Open("doors.rvt", Doors, new AppDoorOrientation());
            Step<DoorForm>(f => Find<Button>(f, "btnAddExc").PerformClick());
            // Pressing Select with no row chosen must return without a family.
            Step<ElementForm>(f => Find<Button>(f, "btnSelect").PerformClick());
            Step<DoorForm>(f => Find<Button>(f, "btnSave").PerformClick());
            Answer("Yes");

            Run(new CmdDoorOrientation());

            Assert.Empty(new InfoGenerator().GetDoorReversedData(doc));
        }

        // ---- layers tag ----

        private const string Structures = @"{ ""kind"": ""project"", ""activeView"": 2, ""elements"": [
  { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"", ""elevation"": 0.0 }, { ""class"": ""View"", ""id"": 2, ""name"": ""Level 1"", ""viewType"": ""FloorPlan"" },
  { ""class"": ""Material"", ""id"": 3, ""name"": ""Plaster"" }, { ""class"": ""Material"", ""id"": 4, ""name"": ""Brick"" }, { ""class"": ""Material"", ""id"": 6, ""name"": ""Concrete"" },
  { ""class"": ""WallType"", ""id"": 5, ""name"": ""Brick 270"", ""layers"": [ { ""width"": 0.0492125984251969, ""function"": ""Finish1"", ""material"": 3 },
      { ""width"": 0.820209973753281, ""function"": ""Structure"", ""material"": 4 }, { ""width"": 0.0164041994750656, ""function"": ""Finish2"", ""material"": -1 } ] },
  { ""class"": ""WallType"", ""id"": 7, ""name"": ""Curtain"" },
  { ""class"": ""FloorType"", ""id"": 8, ""name"": ""Slab 200"", ""layers"": [ { ""width"": 0.656167979002625, ""function"": ""Structure"", ""material"": 6 }, { ""width"": 0.164041994750656, ""function"": ""Finish1"", ""material"": 3 } ] },
  { ""class"": ""Wall"", ""id"": 10, ""type"": 5, ""level"": 1, ""line"": [[0,0,0],[20,0,0]] },
  { ""class"": ""Wall"", ""id"": 11, ""type"": 7, ""level"": 1, ""line"": [[0,10,0],[20,10,0]] },
  { ""class"": ""Floor"", ""id"": 12, ""type"": 8, ""level"": 1 } ] }";

        /// <summary>Puts the shipped shared parameter file and tag family where Settings looks for them.</summary>
        private static void ShipResources()
        {
            // Walks up from the test binaries until a TalriTor/Resources folder appears.
            string source = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(source, "TalriTor", "Resources"))) source = Path.GetDirectoryName(source.TrimEnd('/'));
            source = Path.Combine(source, "TalriTor", "Resources");
            Directory.CreateDirectory(Settings.Instance.ResourceVersionDir);
            // ResourcesDir and ResourceVersionDir are joined with plain string concatenation, so
            // they must end with a directory separator.
            File.Copy(Path.Combine(source, "BT_shared_params.txt"), Settings.Instance.ResourcesDir + "BT_shared_params.txt", true);
            File.Copy(Path.Combine(source, "2020", "BT_Popisek_skladby.rfa"), Settings.Instance.ResourceVersionDir + "BT_Popisek_skladby.rfa", true);
        }

        private Result Tag(Document doc, int id)
        {
            uiApp.Activate(doc);
            // The pick returns only the candidate with the given id, whatever the prompt or the
            // several flag.
            Selection.PickHook = (d, candidates, prompt, several) => candidates.Where(e => e.Id.IntegerValue == id).ToList();
            return Run(new CmdLayersTag());
        }

        /// <summary>
        /// Single expects exactly one tag on the element, so tagging the same element twice would
        /// fail here.
        /// </summary>
        private static IndependentTag TagOf(Document doc, int id) => new FilteredElementCollector(doc).OfClass(typeof(IndependentTag)).Cast<IndependentTag>().Single(t => t.TaggedLocalElementId.IntegerValue == id);

        [Fact]
        public void Layers_tag_command_writes_the_layers_and_tags_the_picked_wall_and_floor_with_the_type_of_their_layer_count()
        {
            ShipResources();
            Document doc = Open("structures.rvt", Structures);

            Assert.Equal(Result.Succeeded, Tag(doc, 10));
            Assert.Equal(Result.Succeeded, Tag(doc, 12));

            // A successful run shows no TaskDialog and no message box.
            Assert.Empty(dialogs);
            doc = SaveAndReopen(doc);
            Element wallType = doc.GetElement(new ElementId(5));
            // Outside layer last, each row the material padded to the longest name and the thickness in mm right-aligned.
            string byCategory = "<" + LocalizedStrings.ByCategory + ">";
            // The widths in feet are 0.0492125984251969 × 304.8 = 15 mm, 0.820209973753281 × 304.8
            // = 250 mm and 0.0164041994750656 × 304.8 = 5 mm. Each thickness is right-aligned to
            // seven characters before " mm". The index counts from the end of the layer list, so
            // Plaster, first in the list, is layer_2.
            Assert.Equal("Plaster".PadRight(byCategory.Length) + "     15 mm", wallType.LookupParameter("layer_2").AsString());
            Assert.Equal("Brick".PadRight(byCategory.Length) + "    250 mm", wallType.LookupParameter("layer_1").AsString());
            // The last layer has material -1, so it shows the by-category name, which is the
            // longest name and sets the pad width.
            Assert.Equal(byCategory + "      5 mm", wallType.LookupParameter("layer_0").AsString());
            // The tag type name comes from the layer count: three wall layers give "03 layers" and
            // two floor layers give "02 layers".
            Assert.Equal("03 layers", doc.GetElement(TagOf(doc, 10).GetTypeId()).Name);
            Assert.Equal("02 layers", doc.GetElement(TagOf(doc, 12).GetTypeId()).Name);
            // Concrete is first of the floor's two layers, so it is layer_1.
            Assert.StartsWith("Concrete", doc.GetElement(new ElementId(8)).LookupParameter("layer_1").AsString());
            Assert.Equal(Settings.Instance.RealLayerTagFamilyName, ((FamilySymbol)doc.GetElement(TagOf(doc, 12).GetTypeId())).Family.Name);
        }

        [Fact]
        public void Layers_tag_command_shows_its_message_for_a_type_without_layers_and_for_a_missing_tag_family()
        {
            ShipResources();
            Document doc = Open("structures.rvt", Structures);

            // Wall 11 has the curtain type, which has no layers.
            Tag(doc, 11);
            Assert.Equal(new[] { LocalizedStrings.ErrLayerNotTag }, dialogs);

            File.Delete(Settings.Instance.ResourceVersionDir + "BT_Popisek_skladby.rfa");
            try
            {
                // With the tag family file deleted, the command opens a message box instead of a
                // TaskDialog, so Answer clicks OK and captures its text.
                Document other = Open("other.rvt", Structures);
                dialogs.Clear();
                Answer("OK");
                Tag(other, 10);
                Assert.StartsWith(LocalizedStrings.LayerTagNotFound, dialogs.First());
                Assert.Empty(new FilteredElementCollector(other).OfClass(typeof(IndependentTag)));
            }
            finally
            {
                // Restores the deleted family for the tests that follow.
                ShipResources();
            }
        }

        [Fact]
        public void Layers_tag_command_puts_the_users_shared_parameter_file_back_when_the_layers_group_is_missing()
        {
            ShipResources();
            string txt = Settings.Instance.ResourcesDir + "BT_shared_params.txt";
            // Renames the Layers group in the shipped shared parameter file, so the command cannot
            // find it there.
            File.WriteAllText(txt, File.ReadAllText(txt).Replace("\tLayers", "\tOther"));
            app.SharedParametersFilename = Path.Combine(dir, "user.txt");
            try
            {
                Tag(Open("structures.rvt", Structures), 10);
                // The application's shared parameter file must be the user's file again after the
                // command.
                Assert.Equal(Path.Combine(dir, "user.txt"), app.SharedParametersFilename);
            }
            finally
            {
                ShipResources();
            }
        }

        [Fact]
        public void Layer_selection_form_lists_a_layer_without_material_and_the_core_boundaries_interior_side_first()
        {
            Document doc = Open("structures.rvt", Structures);
            using (var form = new LayerSelectionForm((HostObjAttributes)doc.GetElement(new ElementId(5)), doc, new ElementId(4)))
            {
                form.Show();
                // The rows run from the last structure layer to the first, between the two
                // core-boundary rows. The layer with no material shows the by-category name.
                Assert.Equal(new[] { "Vnitřní hranice nosné části", "<" + LocalizedStrings.ByCategory + ">", "Brick", "Plaster", "Vnější hranice nosné části" },
                    Find<ListView>(form, "lvLayers").Items.Cast<ListViewItem>().Select(i => i.Text));
            }
        }

        [Fact]
        public void Structure_updater_rewrites_the_layers_and_the_tag_type_when_the_structure_changes()
        {
            ShipResources();
            Document doc = Open("structures.rvt", Structures, new AppLayersTag());
            Tag(doc, 10);
            var wallType = (WallType)doc.GetElement(new ElementId(5));

            // Replacing the structure with two layers inside a committed transaction is what the
            // updater registered by AppLayersTag reacts to.
            Change(doc, () => wallType.SetCompoundStructure(CompoundStructure.CreateSimpleCompoundStructure(new List<CompoundStructureLayer>
            {
                new CompoundStructureLayer(0.5, MaterialFunctionAssignment.Structure, new ElementId(6)),
                new CompoundStructureLayer(0.1, MaterialFunctionAssignment.Finish1, new ElementId(3)),
            })));

            // Two layers now, so the tag switches to "02 layers", Concrete becomes layer_1 and
            // Plaster layer_0.
            Assert.Equal("02 layers", doc.GetElement(TagOf(doc, 10).GetTypeId()).Name);
            Assert.StartsWith("Concrete", wallType.LookupParameter("layer_1").AsString());
            Assert.StartsWith("Plaster", wallType.LookupParameter("layer_0").AsString());
        }

        // ---- unit converter ----

        [Fact]
        public void Unit_converter_switches_the_family_units_and_says_so()
        {
            // The new family starts in metric units, so the first run switches it to imperial.
            Document family = Open("door.rfa", @"{ ""kind"": ""family"", ""familyCategory"": ""OST_Doors"", ""elements"": [] }");
            Answer("OK");
            Assert.Equal(Result.Succeeded, Run(new CmdUnitConverter()));
            Assert.Equal(DisplayUnit.IMPERIAL, family.DisplayUnitSystem);

            // The imperial setting survives a save and reopen. The second run turns it back to
            // metric.
            family = SaveAndReopen(family);
            Assert.Equal(DisplayUnit.IMPERIAL, family.DisplayUnitSystem);
            Answer("OK");
            Run(new CmdUnitConverter());
            Assert.Equal(DisplayUnit.METRIC, family.DisplayUnitSystem);
            // Each switch shows one message box, in order: imperial first, then metric.
            Assert.Contains(LocalizedStrings.MsgUnitImperial, dialogs[0]);
            Assert.Contains(LocalizedStrings.MsgUnitMetric, dialogs[1]);
        }

        // ---- settings and window sill ----

        private const string Openings = @"{ ""kind"": ""project"", ""activeView"": 2, ""elements"": [
  { ""class"": ""Level"", ""id"": 1, ""name"": ""Level 1"", ""elevation"": 0.0 }, { ""class"": ""View"", ""id"": 2, ""name"": ""Level 1"", ""viewType"": ""FloorPlan"" },
  { ""class"": ""Family"", ""id"": 30, ""name"": ""Window"", ""content"": { ""kind"": ""family"", ""familyCategory"": ""OST_Windows"" } },
  { ""class"": ""FamilySymbol"", ""id"": 31, ""name"": ""Window 1200"", ""category"": ""OST_Windows"", ""family"": 30, ""active"": true,
    ""params"": { ""CASEWORK_HEIGHT"": 3.937008, ""Frame height"": 4.265092 } },
  { ""class"": ""Family"", ""id"": 32, ""name"": ""Door"", ""content"": { ""kind"": ""family"", ""familyCategory"": ""OST_Doors"" } },
  { ""class"": ""FamilySymbol"", ""id"": 33, ""name"": ""Door 2100"", ""category"": ""OST_Doors"", ""family"": 32, ""active"": true, ""params"": { ""CASEWORK_HEIGHT"": 6.889764 } },
  { ""class"": ""FamilyInstance"", ""id"": 40, ""category"": ""OST_Windows"", ""type"": 31, ""point"": [1, 0, 0], ""params"": { ""INSTANCE_SILL_HEIGHT_PARAM"": 2.952756 } },
  { ""class"": ""FamilyInstance"", ""id"": 41, ""category"": ""OST_Doors"", ""type"": 33, ""point"": [5, 0, 0] },
  { ""class"": ""Dimension"", ""id"": 50, ""references"": [40, 40] },
  { ""class"": ""Dimension"", ""id"": 51, ""references"": [41] },
  { ""class"": ""Dimension"", ""id"": 52, ""references"": [41, 41] } ] }";

        /// <summary>
        /// Reads the text that the window sill updater wrote below the dimension.
        /// </summary>
        private static string Below(Document doc, int id) => ((Dimension)doc.GetElement(new ElementId(id))).Below;

        [Fact]
        public void Window_sill_updater_writes_the_opening_heights_below_the_changed_dimensions()
        {
            UserSettings.Default.WindowSill = true;
            // With an empty parameter name, the window height comes from CASEWORK_HEIGHT: 3.937008
            // ft × 304.8 = 1200 mm.
            UserSettings.Default.WinHeightParam = "";
            Document doc = Open("openings.rvt", Openings, new AppWindowSill());

            // Setting a comment on all three dimensions in one commit makes each of them a changed
            // element for the updater.
            Change(doc, () => new[] { 50, 51, 52 }.ToList().ForEach(i => doc.GetElement(new ElementId(i)).get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("x")));

            doc = SaveAndReopen(doc);
            // Window: height (sill); door: height; a dimension with one reference gets nothing, and the next one still does.
            Assert.Equal("1200 (900)", Below(doc, 50));
            Assert.Equal("", Below(doc, 51));
            Assert.Equal("2100", Below(doc, 52));
        }

        [Fact]
        public void Settings_dialog_saves_the_window_height_parameter_that_the_sill_text_then_uses()
        {
            UserSettings.Default.WindowSill = true;
            Document doc = Open("openings.rvt", Openings, new AppWindowSill());
            Step<SettingForm>(f =>
            {
                // The form has exactly one checkbox, saved as ObjectInsert. The last combo box
                // holds the window height parameter.
                f.Controls.OfType<CheckBox>().Single().Checked = true;
                ComboBox windows = f.Controls.OfType<ComboBox>().Last();
                windows.SelectedItem = "Frame height";
                f.Controls.OfType<Button>().Single(b => b.Text == LocalizedStrings.Get("BtnSaveSettings")).PerformClick();
            });
            Answer("OK");

            Assert.Equal(Result.Succeeded, Run(new CmdSetting()));

            Assert.Equal("Frame height", UserSettings.Default.WinHeightParam);
            Assert.True(UserSettings.Default.ObjectInsert);
            Change(doc, () => doc.GetElement(new ElementId(50)).get_Parameter(BuiltInParameter.ALL_MODEL_INSTANCE_COMMENTS).Set("x"));
            // Frame height is 4.265092 ft × 304.8 = 1300 mm. It replaces CASEWORK_HEIGHT once
            // saved, and the sill stays 900.
            Assert.Equal("1300 (900)", Below(doc, 50));
        }

        // ---- updater launch ----

        [Fact]
        public void Downloaded_update_package_is_kept_for_the_updater_at_shutdown()
        {
            string package = Path.Combine(dir, "package");
            Directory.CreateDirectory(package);
            string zip = Path.Combine(package, "talritor-" + Guid.NewGuid().ToString("N") + ".zip");
            File.WriteAllText(zip, "zip");
            var addon = new RevitAddon(Path.Combine(dir, "config.ini"));
            int? code = null;
            // The private static NewCompletable turns the action into the int handle that
            // StringCompletedCallback takes. The action records the code passed back.
            MethodInfo newCompletable = typeof(MelroBex.Addon).Assembly.GetType("MelroBex.SolveriaCommon").GetMethod("NewCompletable", BindingFlags.Static | BindingFlags.NonPublic);
            var callback = new MelroBex.StringCompletedCallback((int)newCompletable.Invoke(null, new object[] { new Action<int, string, string>((c, m, unused) => code = c) }));
            App.UpdateZipFile = null;
            try
            {
                // ProcessFilesOfDirectory is private, so it is called by reflection on the folder
                // that holds the zip.
                typeof(RevitAddon).GetMethod("ProcessFilesOfDirectory", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(addon, new object[] { package, callback });

                Assert.Equal(0, code);
                // The package is kept under a different path than the downloaded one, with the
                // same content, and App.UpdateZipFile points to it.
                Assert.NotEqual(zip, App.UpdateZipFile);
                Assert.Equal("zip", File.ReadAllText(App.UpdateZipFile));
            }
            finally
            {
                // Deletes the kept copy and clears the static path, so the next test sees no
                // pending update.
                if (App.UpdateZipFile != null) File.Delete(App.UpdateZipFile);
                App.UpdateZipFile = null;
            }
        }
    }
}
