/*
 * Lists the layers of a compound host type in a list view and lets the user set one layer's
 * material. The Load handler builds the rows, each carrying its layer index in a hidden second
 * column. The apply handler reads that column back, writes the material through a fresh compound
 * structure inside its own transaction, then rebuilds the list. The type, document and material id
 * are fixed at construction and shared by both paths.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Autodesk.Revit.DB;

namespace TalriTor.Common
{
    /// <summary>
    /// Lists the layers of a compound host type and applies the given material to the layer the
    /// user picks. The change is written to the type, so every element of that type is affected.
    /// </summary>
    public class LayerSelectionForm : Form
    {
        private HostObjAttributes type;
        private ElementId materialId;
        private Document doc;

        public LayerSelectionForm(HostObjAttributes type, Document doc, ElementId materialId)
        {
            InitializeComponent();
            this.type = type;
            this.doc = doc;
            this.materialId = materialId;
        }

        /// <summary>
        /// Wired to the form's Load event in InitializeComponent, so the list is filled when the
        /// form first shows.
        /// </summary>
        private void SelectionForm_Load(object sender, EventArgs e)
        {
            LoadListView();
        }

        /// <summary>
        /// Called on load and again after each apply, so it must fully reset the view.
        /// </summary>
        private void LoadListView()
        {
            CompoundStructure cs = type.GetCompoundStructure();
            lblNameValue.Text = type.Name;
            // The {0:0} format rounds to whole millimetres, so 299.6 mm shows as "300 mm".
            lblWidthValue.Text = string.Format("{0:0} mm", Utils.ConvertToMillimeters(cs.GetWidth()));

            lvLayers.Items.Clear();
            // Columns are cleared as well as items; otherwise every reload would append a
            // duplicate set of columns.
            lvLayers.Columns.Clear();
            lvLayers.Columns.Add("Materiál", 250);
            // Zero-width column that holds the layer index; core boundary rows hold -1 there.
            lvLayers.Columns.Add("Layer_index", 0);
            lvLayers.Columns.Add("Výrobce", 150);
            lvLayers.Columns.Add("Tloušťka", 75);
            lvLayers.Columns.Add("Funkce", 150);

            IList<CompoundStructureLayer> layers = cs.GetLayers();
            // Example with five layers and core indices 1 to 3: the rows come out as layer 4,
            // inner boundary, layers 3, 2 and 1, outer boundary, then layer 0.
            int firstLayerIndex = cs.GetFirstCoreLayerIndex();
            int lastLayerIndex = cs.GetLastCoreLayerIndex();

            // Runs from the last layer index down to 0, so the last layer sits at the top of the
            // list.
            for (int i = layers.Count; i-- > 0; )
            {
                // Null when the layer's material id does not resolve to a Material element.
                Material mat = doc.GetElement(layers[i].MaterialId) as Material;

                //zobrazit zvyraznenou vnitrni hranici nosne casti
                if (i == lastLayerIndex)
                {
                    // Boundary rows bracket the core: given the descending order, this one goes
                    // above the last core layer and the other below the first.
                    ListViewItem innerBound = new ListViewItem("Vnitřní hranice nosné části");
                    innerBound.BackColor = System.Drawing.Color.Gray;
                    innerBound.ForeColor = System.Drawing.Color.White;
                    innerBound.SubItems.Add("-1");
                    lvLayers.Items.Add(innerBound);
                }

                // Layers without a material show the same by-category placeholder used in the tag
                // text.
                ListViewItem item = new ListViewItem(mat != null ? mat.Name : $"<{LocalizedStrings.ByCategory}>");
                // This must stay the second cell, because the apply handler reads the index from
                // SubItems[1].
                item.SubItems.Add(i.ToString());
                // A layer without a material or manufacturer leaves this cell empty.
                item.SubItems.Add(mat?.get_Parameter(BuiltInParameter.PROPERTY_SHORT_NAME_OF_MANUFACTURER)?.AsString());
                // One decimal place, so a 12.46 mm layer shows as "12.5".
                item.SubItems.Add(string.Format("{0:0.0}", Utils.ConvertToMillimeters(layers[i].Width)));
                item.SubItems.Add(layers[i].Function.ToString());
                lvLayers.Items.Add(item);

                //zobrazit zvyraznenou vnejsi hranici nosne casti
                if (i == firstLayerIndex)
                {
                    ListViewItem outerBound = new ListViewItem("Vnější hranice nosné části");
                    outerBound.BackColor = System.Drawing.Color.Gray;
                    outerBound.ForeColor = System.Drawing.Color.White;
                    outerBound.SubItems.Add("-1");
                    lvLayers.Items.Add(outerBound);
                }
            }
        }

        /// <summary>
        /// Opens its own transaction, so it cannot run while another transaction is open on the
        /// document.
        /// </summary>
        private void btnApplyMaterial_Click(object sender, EventArgs e)
        {
            if (lvLayers.SelectedItems.Count > 0)
            {
                ListViewItem item = lvLayers.SelectedItems[0];
                // Reads the hidden index column; boundary rows give -1 and change nothing.
                int layerIndex = Convert.ToInt32(item.SubItems[1].Text);
                if (layerIndex != -1)
                {
                    // A new structure is fetched each time so the change starts from the type's
                    // current layers.
                    CompoundStructure cs = type.GetCompoundStructure();
                    using (Transaction trans = new Transaction(doc))
                    {
                        trans.Start("Changing material");
                        cs.SetMaterialId(layerIndex, materialId);
                        // Writing the structure back to the type is what applies the new material.
                        type.SetCompoundStructure(cs);
                        trans.Commit();
                    }
                }

                // The list is rebuilt even when a boundary row was selected.
                LoadListView();
            }
        }

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Releases the designer container only on explicit disposal, then lets the base form
        /// dispose its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.Windows.Forms.ListView lvLayers;
        private System.Windows.Forms.Button btnApplyMaterial;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.Label lblNameValue;
        private System.Windows.Forms.Label lblWidthValue;

        /// <summary>
        /// MultiSelect is off, so the apply handler's SelectedItems[0] is the only selected row.
        /// </summary>
        private void InitializeComponent()
        {
            this.lvLayers = new System.Windows.Forms.ListView();
            this.btnApplyMaterial = new System.Windows.Forms.Button();
            this.lblName = new System.Windows.Forms.Label();
            this.lblWidth = new System.Windows.Forms.Label();
            this.lblNameValue = new System.Windows.Forms.Label();
            this.lblWidthValue = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lvLayers
            // 
            this.lvLayers.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvLayers.FullRowSelect = true;
            this.lvLayers.GridLines = true;
            this.lvLayers.HideSelection = false;
            this.lvLayers.Location = new System.Drawing.Point(12, 74);
            this.lvLayers.MultiSelect = false;
            this.lvLayers.Name = "lvLayers";
            this.lvLayers.Size = new System.Drawing.Size(769, 463);
            this.lvLayers.TabIndex = 0;
            this.lvLayers.UseCompatibleStateImageBehavior = false;
            this.lvLayers.View = System.Windows.Forms.View.Details;
            // 
            // btnApplyMaterial
            // 
            this.btnApplyMaterial.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnApplyMaterial.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnApplyMaterial.Location = new System.Drawing.Point(687, 12);
            this.btnApplyMaterial.Name = "btnApplyMaterial";
            this.btnApplyMaterial.Size = new System.Drawing.Size(94, 56);
            this.btnApplyMaterial.TabIndex = 1;
            this.btnApplyMaterial.Text = "Aplikovat";
            this.btnApplyMaterial.UseVisualStyleBackColor = true;
            this.btnApplyMaterial.Click += new System.EventHandler(this.btnApplyMaterial_Click);
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblName.Location = new System.Drawing.Point(12, 12);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(80, 15);
            this.lblName.TabIndex = 2;
            this.lblName.Text = "Název rodiny:";
            // 
            // lblWidth
            // 
            this.lblWidth.AutoSize = true;
            this.lblWidth.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblWidth.Location = new System.Drawing.Point(12, 39);
            this.lblWidth.Name = "lblWidth";
            this.lblWidth.Size = new System.Drawing.Size(57, 15);
            this.lblWidth.TabIndex = 3;
            this.lblWidth.Text = "Tloušťka:";
            // 
            // lblNameValue
            // 
            this.lblNameValue.AutoSize = true;
            this.lblNameValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblNameValue.Location = new System.Drawing.Point(131, 12);
            this.lblNameValue.Name = "lblNameValue";
            this.lblNameValue.Size = new System.Drawing.Size(39, 15);
            this.lblNameValue.TabIndex = 4;
            this.lblNameValue.Text = "name";
            // 
            // lblWidthValue
            // 
            this.lblWidthValue.AutoSize = true;
            this.lblWidthValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.lblWidthValue.Location = new System.Drawing.Point(131, 39);
            this.lblWidthValue.Name = "lblWidthValue";
            this.lblWidthValue.Size = new System.Drawing.Size(36, 15);
            this.lblWidthValue.TabIndex = 5;
            this.lblWidthValue.Text = "width";
            // 
            // LayerSelectionForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(793, 549);
            this.Controls.Add(this.lblWidthValue);
            this.Controls.Add(this.lblNameValue);
            this.Controls.Add(this.lblWidth);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.btnApplyMaterial);
            this.Controls.Add(this.lvLayers);
            this.Name = "LayerSelectionForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "SelectionForm";
            this.Load += new System.EventHandler(this.SelectionForm_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
