/*
 * Shows the given elements as ID and name rows in a dialog. On Select, it hands the chosen rows
 * back to the caller through Selected and sets DialogResult to OK.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Windows.Forms;

using TalriTor.Properties;

using System;

namespace TalriTor.DoorOrientation
{
    public partial class ElementForm : Form
    {
        IEnumerable<Element> elements;

        public ElementForm(IEnumerable<Element> elements)
        {
            InitializeComponent();
            this.elements = elements;

            lvElements.Columns.Add("ID", 50);
            lvElements.Columns.Add(LocalizedStrings.Name, 350);

            foreach (Element elem in elements)
            {
                // The element id is shown as its IntegerValue text, so Selected carries ids as
                // strings, not ElementId values.
                lvElements.Items.Add(new ListViewItem(new string[] { elem.Id.IntegerValue.ToString(), elem.Name }));
            }
        }

        public List<string[]> Selected { get; set; }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void btnSelect_Click(object sender, EventArgs e)
        {
            // With no row highlighted, Select acts as cancel, and Selected keeps its previous
            // value, which is null if it was never set.
            if (lvElements.SelectedItems.Count > 0)
            {
                Selected = new List<string[]>();
                foreach (ListViewItem item in lvElements.SelectedItems)
                {
                    // Each entry is {id, name}, matching the column order added in the
                    // constructor.
                    Selected.Add(new string[] { item.SubItems[0].Text, item.SubItems[1].Text });
                }
                this.DialogResult = DialogResult.OK;
            }
            else
            {
                this.DialogResult = DialogResult.Cancel;
            }
            this.Close();
        }

        private void SetLocalizations()
        {
            // Runs on Load, after the constructor, replacing the designer's button texts and
            // appending the localized title to the designer's caption.
            Text += string.Format(" | {0}", LocalizedStrings.TitleDoorFamilySelect);
            btnSelect.Text = LocalizedStrings.BtnSelect;
            btnCancel.Text = LocalizedStrings.BtnCancel;
            this.Icon = Resources._doorTag;
        }

        private void ElementForm_Load(object sender, EventArgs e)
        {
            SetLocalizations();
        }
    }
}
