using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Form = System.Windows.Forms.Form;
using Point = System.Drawing.Point;
using Color = System.Drawing.Color;

namespace TalriTor.Tools.Project.Setting {
    /// <summary>
    /// The user settings that have no other dialog: insert an imported object into the project,
    /// the default cut and surface fill colours of imported materials, and the door and window
    /// parameters that hold the height shown by the window sill tag (chosen from the length
    /// parameters of the project's door and window types).
    /// </summary>
    public class SettingForm : Form {
        private readonly CheckBox chbObjectInsert;
        private readonly Button btnCutColor;
        private readonly Button btnSurfaceColor;
        private readonly ComboBox cbDoorHeight;
        private readonly ComboBox cbWinHeight;

        public SettingForm(Autodesk.Revit.ApplicationServices.Application app, Document doc) {
            var settings = Properties.Settings.Default;
            Text = LocalizedStrings.BtnSettings;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            // Rows are 32 apart from 12 (44, 76, 108, 140); the buttons at 192 and 25 high end at
            // 217, inside 230.
            ClientSize = new Size(420, 230);

            chbObjectInsert = new CheckBox { Text = LocalizedStrings.Get("InsertObjectToProject"), Checked = settings.ObjectInsert, Location = new Point(12, 12), Size = new Size(396, 20) };
            btnCutColor = ColorButton(LocalizedStrings.Get("FillCutColor"), settings.FillCutColor, 44);
            btnSurfaceColor = ColorButton(LocalizedStrings.Get("FillSurfaceColor"), settings.FillSurfaceColor, 76);
            // ColorButton and ParamCombo add their label and control to Controls themselves, so
            // only the checkbox and buttons are added below.
            cbDoorHeight = ParamCombo(LocalizedStrings.Get("DoorHeightParam"), HeightParams(doc, BuiltInCategory.OST_Doors), settings.DoorHeightParam, 108);
            cbWinHeight = ParamCombo(LocalizedStrings.Get("WinHeightParam"), HeightParams(doc, BuiltInCategory.OST_Windows), settings.WinHeightParam, 140);

            // Save has no DialogResult: its Click handler writes the settings and then closes with
            // OK, so Cancel or Esc leaves the settings untouched.
            var btnSave = new Button { Text = LocalizedStrings.Get("BtnSaveSettings"), Location = new Point(232, 192), Size = new Size(90, 25) };
            btnSave.Click += btnSave_Click;
            var btnCancel = new Button { Text = LocalizedStrings.BtnCancel, DialogResult = DialogResult.Cancel, Location = new Point(328, 192), Size = new Size(80, 25) };
            Controls.Add(chbObjectInsert);
            Controls.Add(btnSave);
            Controls.Add(btnCancel);
            CancelButton = btnCancel;
        }

        private Button ColorButton(string text, Color color, int top) {
            // The label sits 4 below the row top to line its text up with the button; for top 44
            // it is at 48.
            Controls.Add(new Label { Text = text, Location = new Point(12, top + 4), Size = new Size(220, 20) });
            var button = new Button { BackColor = color, Location = new Point(240, top), Size = new Size(168, 25) };
            button.Click += (s, e) => {
                // The dialog starts at the current colour; cancelling keeps it. The chosen colour
                // lives only in BackColor, which btnSave_Click reads.
                using (var dialog = new ColorDialog { Color = button.BackColor }) {
                    if (dialog.ShowDialog() == DialogResult.OK)
                        button.BackColor = dialog.Color;
                }
            };
            Controls.Add(button);
            return button;
        }

        private ComboBox ParamCombo(string text, IEnumerable<string> names, string selected, int top) {
            Controls.Add(new Label { Text = text, Location = new Point(12, top + 4), Size = new Size(220, 20) });
            // With the default drop-down style a name can also be typed; Text, not the selected
            // item, is what gets saved.
            var combo = new ComboBox { Location = new Point(240, top), Size = new Size(168, 21) };
            // An empty entry keeps the built-in height parameter.
            combo.Items.Add(string.Empty);
            foreach (string name in names)
                combo.Items.Add(name);
            // A null setting shows as the empty entry; a saved name absent from this project still
            // shows as text.
            combo.Text = selected ?? string.Empty;
            Controls.Add(combo);
            return combo;
        }

        private static IEnumerable<string> HeightParams(Document doc, BuiltInCategory category) {
            // Many types share a parameter name; the set keeps each name once, sorted.
            var names = new SortedSet<string>();
            foreach (Element type in new FilteredElementCollector(doc).OfCategory(category).WhereElementIsElementType().ToElements()) {
                foreach (Parameter p in type.Parameters) {
                    // Any parameter stored as a double qualifies, whatever its unit.
                    if (p.StorageType == StorageType.Double)
                        names.Add(p.Definition.Name);
                }
            }
            return names;
        }

        private void btnSave_Click(object sender, EventArgs e) {
            var settings = Properties.Settings.Default;
            settings.ObjectInsert = chbObjectInsert.Checked;
            settings.FillCutColor = btnCutColor.BackColor;
            settings.FillSurfaceColor = btnSurfaceColor.BackColor;
            settings.DoorHeightParam = cbDoorHeight.Text;
            settings.WinHeightParam = cbWinHeight.Text;
            settings.Save();
            MessageBox.Show(LocalizedStrings.Get("MsgSettingsSaved"), LocalizedStrings.Info, MessageBoxButtons.OK, MessageBoxIcon.Information);
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
