/*
 * A Revit door-orientation settings dialog: the constructor fills the exception list with elements
 * whose ids are read from the document, and on load the form restores the two door-tag texts from
 * user settings and checks the radio button for the stored door-created option. Door families can
 * be added through a picker dialog, and selected rows can be removed. After a Yes answer, Save
 * writes the listed ids and the chosen option to the document, stores the tag texts in user
 * settings, and then calls the handler's UpdateAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using TalriTor;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace TalriTor.DoorOrientation
{
    public partial class DoorForm : Form {
        private Document doc;
        /// <summary>
        /// One handler instance serves both the reads at construction and load and the writes on
        /// save.
        /// </summary>
        private readonly DoorHandler doorHandler;
        #region Initializare
        public DoorForm(Document doc) {
            InitializeComponent();
            this.doc = doc;
            this.doorHandler = new DoorHandler();
            lvElements.Columns.Add("ID", 50);
            lvElements.Columns.Add(LocalizedStrings.Name, 350);

            // A null result leaves the list empty, and ids that resolve to no element are skipped.
            IEnumerable<ElementId> reversedIds = doorHandler.InfoGenerator.GetDoorReversedData(doc);
            if(reversedIds != null) {
                foreach(ElementId elid in reversedIds) {
                    Element el = doc.GetElement(elid);
                    if (el!=null) {
                        // The first entry becomes the item's Text, so this id string is what
                        // GetElementIdList parses and what the duplicate filter in btnAddExc_Click
                        // compares.
                        lvElements.Items.Add(new ListViewItem(new string[] { el.Id.IntegerValue.ToString(), el.Name }));
                    }
                }
            }
        }

        /// <summary>
        /// Runs from DoorForm_Load and replaces the designer captions; the section name is appended
        /// to the title the designer already set.
        /// </summary>
        void SetLocalizations() {
            this.Text += $" | {LocalizedStrings.TitleDoorSettings}";

            this.gbExceptions.Text = LocalizedStrings.DoorOrientationExceptions;
            this.btnAddExc.Text = LocalizedStrings.BtnAdd;
            this.btnRemoveExc.Text = LocalizedStrings.BtnRemove;
            this.gbDoorTag.Text = LocalizedStrings.DoorOrientationParamVal;
            this.lblLeft.Text = LocalizedStrings.LeftDoor;
            this.lblRight.Text = LocalizedStrings.RightDoor;
            this.gbDoorCreated.Text = LocalizedStrings.DoorCreated;
            this.rdVar0.Text = LocalizedStrings.Var1;
            this.rdVar1.Text = LocalizedStrings.Var2;

            btnSave.Text = LocalizedStrings.BtnSaveSettings;
            btnCancel.Text = LocalizedStrings.BtnCancel;

            this.Icon = Properties.Resources._doorTag;
        }

        #endregion
        #region Events
        private void DoorForm_Load(object sender, EventArgs e)
        {
            SetLocalizations();
            txtLeftSwing.Text = Properties.Settings.Default.LeftOrientation;
            txtRightSwing.Text = Properties.Settings.Default.RightOrientation;

            // Any stored value other than SwingTop checks rdVar1.
            if(doorHandler.InfoGenerator.GetDoorCreatedData(doc) == DoorCreated.SwingTop)
                rdVar0.Checked = true;
            else
                rdVar1.Checked = true;
        }

        private void btnCancel_Click(object sender, EventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Rows are read lazily, when SetDoorData enumerates the sequence; Convert.ToInt32 throws
        /// FormatException if a row's text is not an integer.
        /// </summary>
        IEnumerable<ElementId> GetElementIdList() {
            foreach (ListViewItem item in lvElements.Items) {
                yield return new ElementId(Convert.ToInt32(item.Text));
            }
        }

        private void btnSave_Click(object sender, EventArgs e) {
            DialogResult res = MessageBox.Show(LocalizedStrings.MsgSaveDoorSettings, LocalizedStrings.Question, MessageBoxButtons.YesNo, MessageBoxIcon.Question);          
            if(res==DialogResult.Yes) {
                IEnumerable<ElementId> elementIds = GetElementIdList();
                // The document data and the tag texts are both stored before UpdateAll is called.
                doorHandler.InfoGenerator.SetDoorData(doc, elementIds, (rdVar0.Checked ? DoorCreated.SwingTop : DoorCreated.SwingDown));
                Properties.Settings.Default.LeftOrientation = txtLeftSwing.Text;
                Properties.Settings.Default.RightOrientation = txtRightSwing.Text;
                Properties.Settings.Default.Save();
                this.doorHandler.UpdateAll(doc);
            }
            // The form closes whether the answer was Yes or No.
            this.Close();
        }

        /// <summary>
        /// Both radio buttons sit in gbDoorCreated, so checking one through its picture unchecks
        /// the other.
        /// </summary>
        private void pbVar0_Click(object sender, EventArgs e) {
            rdVar0.Checked = true;
        }

        private void pbVar1_Click(object sender, EventArgs e) {
            rdVar1.Checked = true;
        }


        #endregion

        private void btnAddExc_Click(object sender, EventArgs e) {
            // Only door families are offered, and families whose id already appears in the list
            // are left out so one family is not listed twice.
            var doorFamilies = new FilteredElementCollector(doc).OfClass(typeof(Family)).Cast<Family>().Where(x => x.FamilyCategory.Id.IntegerValue == (int)BuiltInCategory.OST_Doors && !lvElements.Items.Cast<ListViewItem>().Any(i => i.Text == x.Id.ToString()));
            ElementForm elementForm = new ElementForm(doorFamilies);
           // The family query is lazy, so it runs against the list as it stands whenever
           // ElementForm enumerates it.
           DialogResult ret= elementForm.ShowDialog();
            if (ret == DialogResult.OK) {
                // Selected is read only after OK; each string array becomes one row, with its
                // first entry as the id text.
                if (elementForm.Selected != null) {
                    foreach (string[] item in elementForm.Selected) {
                        this.lvElements.Items.Add(new ListViewItem(item));
                    }
                    
                }
            }
        }

        /// <summary>
        /// Removing rows changes only the list; the document keeps the old exceptions until Save.
        /// </summary>
        private void btnRemoveExc_Click(object sender, EventArgs e) {
            if (lvElements.SelectedItems.Count > 0) {
                foreach (ListViewItem item in lvElements.SelectedItems) {
                    item.Remove();
                }
            }

        }
    }
}
