/*
 * Shows the layers of one compound host type as rows of a details list and writes a given material
 * onto the layer the user picks. The constructor stores the type, document and material, and the
 * Load event then fills the list through LoadListView, which reads the compound structure fresh on
 * each call. Each layer row keeps its layer index in a hidden column, and grey rows that mark the
 * core boundaries keep -1 there. The apply button reads that index, changes the structure inside a
 * transaction, writes it back to the type and rebuilds the list.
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
    /// Lists the layers of one compound type and assigns the given material to the layer the user
    /// picks.
    /// </summary>
    public class LayerSelectionForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// These three fields are set once in the constructor and read by both LoadListView and the
        /// apply handler.
        /// </summary>
        private HostObjAttributes type;
        private ElementId materialId;
        private Document doc;

        public LayerSelectionForm(HostObjAttributes type,Document doc, ElementId materialId)
        {
            // This wires the Load and Click handlers, so the list is filled only when the form is
            // shown, after the fields below are set.
            InitializeComponent();

            this.type = type;
            this.doc = doc;
            this.materialId = materialId;            
        }

        private void SelectionForm_Load(object sender, EventArgs e)
        {
            LoadListView();
        }

        private void LoadListView()
        {
            // The structure is fetched on every call, so a rebuild after apply shows the material
            // just written.
            CompoundStructure structure = type.GetCompoundStructure();
            lblNameValue.Text = type.Name;
            // The total width is shown in whole millimetres.
            lblWidthValue.Text = String.Format("{0:0} mm", Utils.ConvertToMillimeters(structure.GetWidth()));

            lvLayers.Items.Clear();

            // The columns are cleared as well as the items because this method runs again after
            // each apply, and re-adding them would otherwise duplicate every column.
            lvLayers.Columns.Clear();
            lvLayers.Columns.Add("Materiál", 250);
            // This zero-width column holds the layer index that apply reads back. Boundary rows
            // carry -1 there.
            lvLayers.Columns.Add("Layer_index", 0);
            lvLayers.Columns.Add("Výrobce", 150);
            lvLayers.Columns.Add("Tloušťka", 75);
            lvLayers.Columns.Add("Funkce", 150);            

            IList<CompoundStructureLayer> layers = structure.GetLayers();
            int firstCoreIndex = structure.GetFirstCoreLayerIndex();
            int lastCoreIndex = structure.GetLastCoreLayerIndex();

            // Rows run from the highest layer index down to 0. A grey boundary row comes before
            // the last core layer and after the first core layer.
            int index = layers.Count;
            // For example, with 3 layers and core indices 1 to 1, the index runs 2, 1, 0 and gives
            // five rows: layer 2, inner boundary, layer 1, outer boundary, layer 0.
            while (index-- > 0)
            {
                // When the material id resolves to no Material, the row shows the by-category text
                // and the null-conditional leaves the manufacturer null.
                Material material = doc.GetElement(layers[index].MaterialId) as Material;                

                if (index == lastCoreIndex)
                {
                    // Nosná konstrukce meze
                    ListViewItem innerBound = new ListViewItem("Vnitřní hranice nosné části");
                    innerBound.BackColor = System.Drawing.Color.Gray;
                    innerBound.ForeColor = System.Drawing.Color.White;
                    innerBound.SubItems.Add("-1");
                    lvLayers.Items.Add(innerBound);
                }

                ListViewItem item = new ListViewItem(material != null ? material.Name : $"<{LocalizedStrings.ByCategory}>");
                item.SubItems.Add(index.ToString());
                item.SubItems.Add(material?.get_Parameter(BuiltInParameter.ALL_MODEL_MANUFACTURER).AsString());
                // The layer thickness is shown in millimetres with one decimal place.
                item.SubItems.Add(String.Format("{0:0.0}", Utils.ConvertToMillimeters(layers[index].Width)));
                item.SubItems.Add(layers[index].Function.ToString());               
                lvLayers.Items.Add(item);
                
                if (index == firstCoreIndex)
                {
                    // Nosná konstrukce meze
                    ListViewItem outerBound = new ListViewItem("Vnější hranice nosné části");
                    outerBound.BackColor = System.Drawing.Color.Gray;
                    outerBound.ForeColor = System.Drawing.Color.White;
                    outerBound.SubItems.Add("-1");
                    lvLayers.Items.Add(outerBound);
                }
            }
        }

        private void btnApplyMaterial_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so at most one row can be selected, and nothing happens when
            // none is.
            if (lvLayers.SelectedItems.Count > 0)
            {
                ListViewItem item = lvLayers.SelectedItems[0];
                // Boundary rows (-1) change nothing, but the list is still rebuilt.
                int layerIndex = Convert.ToInt32(item.SubItems[1].Text);
                if (layerIndex != -1)
                {
                    CompoundStructure structure = type.GetCompoundStructure();

                    // If SetMaterialId or SetCompoundStructure throws, Commit is skipped and the
                    // using block ends the transaction without committing it.
                    using (Transaction transaction = new Transaction(doc))
                    {
                        transaction.Start("Changing material");
                        // The edited structure is written back to the type inside one transaction.
                        structure.SetMaterialId(layerIndex, materialId);
                        type.SetCompoundStructure(structure);
                        transaction.Commit();
                    }
                }
                // Rebuilding shows the new material and keeps the hidden index column in step with
                // the structure.
                LoadListView();
            }
        }

        /// <summary>
        /// This releases the designer components container before the base form is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ListView lvLayers;
        private System.Windows.Forms.Button btnApplyMaterial;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblWidth;
        private System.Windows.Forms.Label lblNameValue;
        private System.Windows.Forms.Label lblWidthValue;

        /// <summary>
        /// Designer layout. The Load and Click subscriptions made here are the only links from the
        /// form to LoadListView and the apply handler.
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
            this.lvLayers.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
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
            this.btnApplyMaterial.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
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
    }
}
