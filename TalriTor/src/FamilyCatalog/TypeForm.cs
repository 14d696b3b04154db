/*
 * Dialog that shows a comma-separated type catalogue file in a grid and maps the selected rows to
 * given FamilySymbols. The constructor loads the file straight away, and GetData throws if it is
 * missing. Each selection change rebuilds SelectedSymbols by matching the first cell to symbol
 * names. The caller reads that list after Import closes the dialog with OK; Cancel closes it with
 * Cancel.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace TalriTor.FamilyCatalog
{
    public class TypeForm : Form
    {
        public IEnumerable<FamilySymbol> SelectedSymbols { get; set; }
        private IEnumerable<FamilySymbol> symbols;

        public TypeForm(string fileName, IEnumerable<FamilySymbol> symbols)
        {
            InitializeComponent();
            this.symbols = symbols;
            LoadDataGridView(fileName);
        }

        private void LoadDataGridView(string fileName)
        {
            var source = GetData(fileName);

            // The first line is the header. Each comma-separated name becomes a column key, and
            // only the text before any '#' is shown as the header. An empty file gives one column.
            var columns = (source.FirstOrDefault() ?? string.Empty).Split(',');
            foreach (var col in columns)
            {
                // Columns.Add takes the key first and the header text second, so e.g.
                // "Width#LENGTH#mm" is keyed in full but shown as "Width".
                familyTypesDgv.Columns.Add(col, col.Split('#')[0]);
            }

            // The header line is not removed from the source, so it is skipped only when it starts
            // with a comma or its first field is empty.
            foreach (var oneLine in source)
            {
                if (oneLine.StartsWith(","))
                {
                    continue;
                }

                // Each match is one field: group 1 captures an opening quote, and group 2 is the
                // content, which may hold commas only when quoted. For example, A,"1,5",B gives A,
                // 1,5 and B.
                var matches = Regex.Matches(oneLine, "(?:^|,)(?=[^\"]|(\")?)\"?((?(1)[^\"]*|[^,\"]*))\"?(?=,|$)");

                var lineInList = new List<string>();
                foreach (Match m in matches)
                {
                    lineInList.Add(m.Groups[2].Value);
                }

                // Lines whose first field, the type name, is empty are not shown.
                if (string.IsNullOrEmpty(lineInList.FirstOrDefault()))
                {
                    continue;
                }

                var row = new DataGridViewRow();
                row.CreateCells(familyTypesDgv, lineInList.ToArray());
                familyTypesDgv.Rows.Add(row);
            }

            // The first column holds type names, so it gets a wider column and a localized header
            // in place of the file's.
            if (familyTypesDgv.ColumnCount > 0)
            {
                familyTypesDgv.Columns[0].Width = 250;
                familyTypesDgv.Columns[0].HeaderText = LocalizedStrings.FamilyTypeName;
            }
        }

        public IEnumerable<string> GetData(string fileName)
        {
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException(LocalizedStrings.Get("ErrFileNotFound", fileName));
            }

            // ReadLines is lazy, and LoadDataGridView enumerates the result twice: once for the
            // header, once for the rows. The system's default ANSI code page is used.
            return File.ReadLines(fileName, Encoding.Default);
        }

        private void familyTypesDgv_SelectionChanged(object sender, EventArgs e)
        {
            var dgv = sender as DataGridView;
            // With no rows selected, SelectedSymbols keeps its previous value, null if nothing was
            // ever selected.
            if (dgv.SelectedRows.Count > 0)
            {
                var result = new List<FamilySymbol>();

                foreach (DataGridViewRow row in dgv.SelectedRows)
                {
                    // The first symbol whose name equals the row's first cell exactly is used;
                    // rows with no such symbol are dropped.
                    var found = symbols.Where(x => x.Name == row.Cells[0].Value.ToString()).FirstOrDefault();

                    if (found != null)
                    {
                        result.Add(found);
                    }
                }

                SelectedSymbols = result;
            }
        }

        private void btnImport_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void TypeForm_Load(object sender, EventArgs e)
        {
            // Runs on Load, after InitializeComponent has set the base title, so the localized
            // part is appended to it.
            Text += " | " + LocalizedStrings.FamilyTypeCatalogue;
            btnCancel.Text = LocalizedStrings.BtnCancel;
            btnImport.Text = LocalizedStrings.BtnImport;
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            var dataGridViewCellStyle1 = new DataGridViewCellStyle();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(TypeForm));
            this.familyTypesDgv = new System.Windows.Forms.DataGridView();
            this.btnImport = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.familyTypesDgv)).BeginInit();
            this.SuspendLayout();
            // 
            // familyTypesDgv
            // 
            this.familyTypesDgv.AllowUserToAddRows = false;
            this.familyTypesDgv.AllowUserToDeleteRows = false;
            this.familyTypesDgv.AllowUserToResizeRows = false;
            this.familyTypesDgv.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.familyTypesDgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.familyTypesDgv.Location = new System.Drawing.Point(0, 0);
            this.familyTypesDgv.Name = "familyTypesDgv";
            this.familyTypesDgv.ReadOnly = true;
            this.familyTypesDgv.RowHeadersWidth = 8;
            this.familyTypesDgv.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(74)))), ((int)(((byte)(173)))), ((int)(((byte)(171)))));
            this.familyTypesDgv.RowsDefaultCellStyle = dataGridViewCellStyle1;
            this.familyTypesDgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.familyTypesDgv.Size = new System.Drawing.Size(1264, 611);
            this.familyTypesDgv.TabIndex = 0;
            this.familyTypesDgv.SelectionChanged += new System.EventHandler(this.familyTypesDgv_SelectionChanged);
            // 
            // btnImport
            // 
            this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnImport.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.btnImport.Location = new System.Drawing.Point(1108, 631);
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(134, 32);
            this.btnImport.TabIndex = 1;
            this.btnImport.Text = "Importovat";
            this.btnImport.UseVisualStyleBackColor = true;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(948, 631);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(134, 32);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Zrušit";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // TypeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1264, 682);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnImport);
            this.Controls.Add(this.familyTypesDgv);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "TypeForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TalriTor";
            this.Load += new System.EventHandler(this.TypeForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.familyTypesDgv)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private DataGridView familyTypesDgv;
        private Button btnImport;
        private Button btnCancel;


    }
}
