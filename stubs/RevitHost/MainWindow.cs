// Stand-in for Revit the program: its window. The ribbon's tabs, panels and buttons as the add-ins made
// them, the active model's elements, a File menu, and the dialogs the API asks the user for.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Form = System.Windows.Forms.Form;
using View = Autodesk.Revit.DB.View;

namespace RevitHost
{
    class MainWindow : Form
    {
        public readonly List<AddIn> AddIns = new List<AddIn>();

        private readonly Autodesk.Revit.ApplicationServices.Application session;
        private readonly UIApplication ui;
        private readonly ConcurrentQueue<Action> events = new ConcurrentQueue<Action>();
        private readonly TabControl ribbon = new TabControl { Dock = DockStyle.Top, Height = 150 };
        private readonly ListView elements = new ListView { Dock = DockStyle.Fill, View = System.Windows.Forms.View.Details, FullRowSelect = true };
        private readonly ToolTip tips = new ToolTip();
        private readonly Timer pump = new Timer { Interval = 50 };
        private readonly Dictionary<PushButton, Button> buttons = new Dictionary<PushButton, Button>();
        private string ribbonShape = "";
        private Queue<string> presses = new Queue<string>();
        private string saveTo;

        public MainWindow(Autodesk.Revit.ApplicationServices.Application session, UIApplication ui)
        {
            this.session = session;
            this.ui = ui;
            Text = "Revit (stand-in) " + session.VersionNumber;
            Size = new Size(1500, 750);

            var menu = new MenuStrip();
            var file = new ToolStripMenuItem("File");
            file.DropDownItems.Add("Open...", null, (s, e) => OpenWithDialog());
            file.DropDownItems.Add("Save", null, (s, e) => Save(null));
            file.DropDownItems.Add("Save As...", null, (s, e) => SaveWithDialog());
            file.DropDownItems.Add("Close", null, (s, e) => CloseActive());
            file.DropDownItems.Add("Exit", null, (s, e) => Close());
            menu.Items.Add(file);
            MainMenuStrip = menu;

            elements.Columns.Add("Id", 70);
            elements.Columns.Add("Category", 160);
            elements.Columns.Add("Class", 160);
            elements.Columns.Add("Name", 400);
            Controls.Add(elements);
            Controls.Add(ribbon);
            Controls.Add(menu);

            // Raised external events run here on the window's thread, soon after they are raised.
            ExternalEvent.Dispatcher = events.Enqueue;
            TaskDialog.Hook = AskTaskDialog;
            Selection.PickHook = Pick;
            session.DocumentChanged += (s, e) => RefreshElements();
            pump.Tick += (s, e) => Pump();
            pump.Start();
        }

        /// <summary>What to do once the window is up: open a project, press buttons, save and exit.</summary>
        public void Script(string project, List<string> pressList, string save)
        {
            presses = new Queue<string>(pressList);
            saveTo = save;
            Shown += (s, e) =>
            {
                if (project != null) Open(project);
            };
        }

        private Document ActiveDocument => ui.ActiveUIDocument?.Document;

        private void Pump()
        {
            Action run;
            while (events.TryDequeue(out run))
            {
                try
                {
                    run();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
                RefreshElements();
            }
            RefreshRibbon();
            if (!Visible)
            {
                return;
            }
            if (presses.Count > 0)
            {
                Press(presses.Dequeue());
            }
            else if (saveTo != null && events.IsEmpty)
            {
                Save(saveTo);
                saveTo = null;
                Close();
            }
        }

        private void Open(string path)
        {
            try
            {
                UIDocument document = ui.OpenAndActivateDocument(Path.GetFullPath(path));
                View view = document.Document.ActiveView;
                if (view != null)
                {
                    document.ActiveView = view;
                }
                RefreshElements();
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, ex.Message, "Open");
            }
        }

        private void OpenWithDialog()
        {
            using (var dialog = new OpenFileDialog { Filter = "Revit files|*.rvt;*.rfa;*.rte;*.rft|All files|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) Open(dialog.FileName);
            }
        }

        private void Save(string path)
        {
            Document doc = ActiveDocument;
            if (doc == null) return;
            if (path != null) doc.SaveAs(Path.GetFullPath(path));
            else if (doc.PathName.Length > 0) doc.Save();
            else SaveWithDialog();
            Console.WriteLine("saved {0}", doc.PathName);
        }

        private void SaveWithDialog()
        {
            using (var dialog = new SaveFileDialog { Filter = "Revit files|*.rvt;*.rfa|All files|*.*" })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK) Save(dialog.FileName);
            }
        }

        private void CloseActive()
        {
            Document doc = ActiveDocument;
            if (doc != null)
            {
                doc.Close(false);
                RefreshElements();
            }
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            pump.Stop();
            foreach (AddIn addIn in AddIns)
            {
                try
                {
                    Console.WriteLine("{0}: OnShutdown {1}", addIn.Name, addIn.Application.OnShutdown(addIn.Controlled));
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex);
                }
            }
        }

        /// <summary>Runs a button's command on this thread, as Revit does.</summary>
        private void Run(PushButton button)
        {
            try
            {
                Type type = LoadAssembly(button.AssemblyName).GetType(button.ClassName, true);
                var command = (IExternalCommand)Activator.CreateInstance(type);
                string message = "";
                // The ElementSet stays empty and is never read back. In Revit, elements the
                // command adds to it are highlighted when it returns Failed, a step this host
                // leaves out.
                Result result = command.Execute(new ExternalCommandData(ui), ref message, new ElementSet());
                Console.WriteLine("{0}: {1} {2}", button.ItemText, result, message);
                if (result == Result.Failed && message.Length > 0)
                {
                    MessageBox.Show(this, message, button.ItemText);
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                MessageBox.Show(this, ex.Message, button.ItemText);
            }
            RefreshElements();
        }

        private void Press(string name)
        {
            PushButton button = buttons.Keys.FirstOrDefault(b => b.ItemText == name || b.Name == name);
            if (button == null)
            {
                Console.Error.WriteLine("no button " + name);
                return;
            }
            Run(button);
        }

        private static Assembly LoadAssembly(string path)
        {
            string full = Path.GetFullPath(path.Replace('\\', Path.DirectorySeparatorChar));
            return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.Location == full) ?? Assembly.LoadFrom(full);
        }

        /// <summary>A button is enabled when its availability class allows it.</summary>
        private bool IsAvailable(PushButton button)
        {
            if (!button.Enabled) return false;
            if (string.IsNullOrEmpty(button.AvailabilityClassName)) return ActiveDocument != null;
            try
            {
                Type type = LoadAssembly(button.AssemblyName).GetType(button.AvailabilityClassName, true);
                var availability = (IExternalCommandAvailability)Activator.CreateInstance(type);
                // An empty CategorySet is passed every time. Revit passes the categories of the
                // currently selected elements, so availability classes that test the selection see
                // none here.
                return availability.IsCommandAvailable(ui, new CategorySet());
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return false;
            }
        }

        /// <summary>Builds the ribbon when its shape changed; updates texts, icons and availability always.</summary>
        private void RefreshRibbon()
        {
            string shape = string.Join("|", Ribbon.Tabs.Select(t => t.Key + ":" + string.Join(",", t.Value.Select(p => p.Name + p.Items.Count))));
            if (shape != ribbonShape)
            {
                ribbonShape = shape;
                ribbon.TabPages.Clear();
                buttons.Clear();
                foreach (var tab in Ribbon.Tabs)
                {
                    var page = new TabPage(tab.Key);
                    var panels = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = false, AutoScroll = true };
                    foreach (RibbonPanel panel in tab.Value)
                    {
                        var box = new GroupBox { Text = panel.Title, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Tag = panel };
                        var row = new FlowLayoutPanel { Location = new Point(3, 16), AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, WrapContents = false };
                        foreach (PushButton item in panel.GetItems().OfType<PushButton>())
                        {
                            var button = new Button { Size = new Size(84, 95), TextImageRelation = TextImageRelation.ImageAboveText, Tag = item };
                            button.Click += (s, e) => Run((PushButton)((Button)s).Tag);
                            buttons[item] = button;
                            row.Controls.Add(button);
                        }
                        box.Controls.Add(row);
                        panels.Controls.Add(box);
                    }
                    page.Controls.Add(panels);
                    ribbon.TabPages.Add(page);
                }
            }
            foreach (GroupBox box in ribbon.TabPages.Cast<TabPage>().SelectMany(p => p.Controls[0].Controls.OfType<GroupBox>()))
            {
                box.Text = ((RibbonPanel)box.Tag).Title;
            }
            foreach (var pair in buttons)
            {
                pair.Value.Text = pair.Key.ItemText;
                pair.Value.Visible = pair.Key.Visible;
                pair.Value.Enabled = IsAvailable(pair.Key);
                pair.Value.Image = IconOf((object)pair.Key.LargeImage);
                if (tips.GetToolTip(pair.Value) != (pair.Key.ToolTip ?? "")) tips.SetToolTip(pair.Value, pair.Key.ToolTip ?? "");
            }
        }

        /// <summary>The pixels behind a WPF image source of the imaging stand-in.</summary>
        private static Image IconOf(object source)
        {
            var bitmap = source?.GetType().GetProperty("Bitmap")?.GetValue(source) as Image;
            return bitmap == null ? null : new Bitmap(bitmap, 32, 32);
        }

        private void RefreshElements()
        {
            Document doc = ActiveDocument;
            Text = "Revit (stand-in) " + session.VersionNumber + (doc == null ? "" : " - " + doc.Title);
            elements.BeginUpdate();
            elements.Items.Clear();
            if (doc != null)
            {
                var all = new FilteredElementCollector(doc).WherePasses(new LogicalOrFilter(new ElementIsElementTypeFilter(), new ElementIsElementTypeFilter(true)));
                foreach (Element element in all)
                {
                    elements.Items.Add(new ListViewItem(new[] { element.Id.IntegerValue.ToString(), element.Category?.Name ?? "", element.GetType().Name, element.Name ?? "" }));
                }
            }
            elements.EndUpdate();
        }

        private TaskDialogResult AskTaskDialog(TaskDialog dialog)
        {
            string text = dialog.MainInstruction + (string.IsNullOrEmpty(dialog.MainContent) ? "" : "\n\n" + dialog.MainContent);
            bool yesNo = dialog.CommonButtons.HasFlag(TaskDialogCommonButtons.Yes) && dialog.CommonButtons.HasFlag(TaskDialogCommonButtons.No);
            // Only the main instruction and content reach the user, with either a Yes/No or an OK
            // choice. Command links, footer, expanded content, verification text and the other
            // common buttons that Revit's TaskDialog shows are left out. An answer other than Yes
            // or No becomes Ok when that button is set, else Close.
            DialogResult answer = MessageBox.Show(text, dialog.Title, yesNo ? MessageBoxButtons.YesNo : MessageBoxButtons.OK);
            return answer == DialogResult.Yes ? TaskDialogResult.Yes : answer == DialogResult.No ? TaskDialogResult.No : dialog.CommonButtons.HasFlag(TaskDialogCommonButtons.Ok) ? TaskDialogResult.Ok : TaskDialogResult.Close;
        }

        /// <summary>Lets the user choose among the elements the filter allows; Cancel gives none.</summary>
        private IList<Element> Pick(Document doc, IList<Element> candidates, string prompt, bool several)
        {
            // Revit lets the user click elements in the view; here the filtered candidates are
            // listed by id, class and name instead. Pressing OK with no row selected gives an
            // empty list, which Selection turns into a cancelled pick, as Escape does in Revit.
            using (var dialog = new Form { Text = string.IsNullOrEmpty(prompt) ? "Pick" : prompt, Size = new Size(500, 400), StartPosition = FormStartPosition.CenterParent })
            {
                var list = new ListBox { Dock = DockStyle.Fill, SelectionMode = several ? SelectionMode.MultiExtended : SelectionMode.One };
                foreach (Element element in candidates)
                {
                    list.Items.Add(element.Id.IntegerValue + "  " + element.GetType().Name + "  " + element.Name);
                }
                var ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
                dialog.Controls.Add(list);
                dialog.Controls.Add(ok);
                dialog.Controls.Add(cancel);
                dialog.AcceptButton = ok;
                dialog.CancelButton = cancel;
                if (dialog.ShowDialog(this) != DialogResult.OK)
                {
                    return new List<Element>();
                }
                return list.SelectedIndices.Cast<int>().Select(i => candidates[i]).ToList();
            }
        }
    }
}
