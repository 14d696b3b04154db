using System.Drawing;
using System.Windows.Forms;

namespace TalriTor.DoorOrientation
{
    partial class DoorForm
    {
        /// <summary>
        /// Variabila de proiectare necesară.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Cod generat de Proiectantul Windows Form

        /// <summary>
        /// Metodă necesară pentru suportul Designerului - nu modificați
        /// conținutul acestei metode cu editorul de cod.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DoorForm));
            this.gbExceptions = new System.Windows.Forms.GroupBox();
            this.lvElements = new System.Windows.Forms.ListView();
            this.btnRemoveExc = new System.Windows.Forms.Button();
            this.btnAddExc = new System.Windows.Forms.Button();
            this.gbDoorTag = new System.Windows.Forms.GroupBox();
            this.txtLeftSwing = new System.Windows.Forms.TextBox();
            this.lblLeft = new System.Windows.Forms.Label();
            this.txtRightSwing = new System.Windows.Forms.TextBox();
            this.lblRight = new System.Windows.Forms.Label();
            this.gbDoorCreated = new System.Windows.Forms.GroupBox();
            this.pbVar0 = new System.Windows.Forms.PictureBox();
            this.rdVar0 = new System.Windows.Forms.RadioButton();
            this.pbVar1 = new System.Windows.Forms.PictureBox();
            this.rdVar1 = new System.Windows.Forms.RadioButton();
            this.btnSave = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.gbExceptions.SuspendLayout();
            this.gbDoorTag.SuspendLayout();
            this.gbDoorCreated.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVar0)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVar1)).BeginInit();
            this.SuspendLayout();
            // 
            // gbExceptions
            // 
            this.gbExceptions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.gbExceptions.Controls.Add(this.lvElements);
            this.gbExceptions.Controls.Add(this.btnRemoveExc);
            this.gbExceptions.Controls.Add(this.btnAddExc);
            this.gbExceptions.Location = new System.Drawing.Point(12, 12);
            this.gbExceptions.Name = "gbExceptions";
            this.gbExceptions.Size = new System.Drawing.Size(396, 417);
            this.gbExceptions.TabIndex = 8;
            this.gbExceptions.TabStop = false;
            this.gbExceptions.Text = "Exceptions";
            // 
            // lvElements
            // 
            this.lvElements.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lvElements.FullRowSelect = true;
            this.lvElements.GridLines = true;
            this.lvElements.HideSelection = false;
            this.lvElements.Location = new System.Drawing.Point(19, 31);
            this.lvElements.Name = "lvElements";
            this.lvElements.Size = new System.Drawing.Size(356, 334);
            this.lvElements.TabIndex = 7;
            this.lvElements.UseCompatibleStateImageBehavior = false;
            this.lvElements.View = System.Windows.Forms.View.Details;
            // 
            // btnRemoveExc
            // 
            this.btnRemoveExc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRemoveExc.Location = new System.Drawing.Point(300, 379);
            this.btnRemoveExc.Name = "btnRemoveExc";
            this.btnRemoveExc.Size = new System.Drawing.Size(75, 23);
            this.btnRemoveExc.TabIndex = 6;
            this.btnRemoveExc.Text = "Remove";
            this.btnRemoveExc.UseVisualStyleBackColor = true;
            this.btnRemoveExc.Click += new System.EventHandler(this.btnRemoveExc_Click);
            // 
            // btnAddExc
            // 
            this.btnAddExc.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnAddExc.Location = new System.Drawing.Point(19, 379);
            this.btnAddExc.Name = "btnAddExc";
            this.btnAddExc.Size = new System.Drawing.Size(75, 23);
            this.btnAddExc.TabIndex = 5;
            this.btnAddExc.Text = "Add";
            this.btnAddExc.UseVisualStyleBackColor = true;
            this.btnAddExc.Click += new System.EventHandler(this.btnAddExc_Click);
            // 
            // gbDoorTag
            // 
            this.gbDoorTag.Controls.Add(this.txtLeftSwing);
            this.gbDoorTag.Controls.Add(this.lblLeft);
            this.gbDoorTag.Controls.Add(this.txtRightSwing);
            this.gbDoorTag.Controls.Add(this.lblRight);
            this.gbDoorTag.Location = new System.Drawing.Point(429, 12);
            this.gbDoorTag.Name = "gbDoorTag";
            this.gbDoorTag.Size = new System.Drawing.Size(263, 112);
            this.gbDoorTag.TabIndex = 7;
            this.gbDoorTag.TabStop = false;
            this.gbDoorTag.Text = "Door Tag";
            // 
            // txtLeftSwing
            // 
            this.txtLeftSwing.Location = new System.Drawing.Point(94, 27);
            this.txtLeftSwing.Name = "txtLeftSwing";
            this.txtLeftSwing.Size = new System.Drawing.Size(144, 20);
            this.txtLeftSwing.TabIndex = 1;
            // 
            // lblLeft
            // 
            this.lblLeft.AutoSize = true;
            this.lblLeft.Location = new System.Drawing.Point(23, 30);
            this.lblLeft.Name = "lblLeft";
            this.lblLeft.Size = new System.Drawing.Size(25, 13);
            this.lblLeft.TabIndex = 0;
            this.lblLeft.Text = "Left";
            // 
            // txtRightSwing
            // 
            this.txtRightSwing.Location = new System.Drawing.Point(94, 64);
            this.txtRightSwing.Name = "txtRightSwing";
            this.txtRightSwing.Size = new System.Drawing.Size(144, 20);
            this.txtRightSwing.TabIndex = 2;
            // 
            // lblRight
            // 
            this.lblRight.AutoSize = true;
            this.lblRight.Location = new System.Drawing.Point(23, 67);
            this.lblRight.Name = "lblRight";
            this.lblRight.Size = new System.Drawing.Size(32, 13);
            this.lblRight.TabIndex = 1;
            this.lblRight.Text = "Right";
            // 
            // gbDoorCreated
            // 
            this.gbDoorCreated.Controls.Add(this.pbVar0);
            this.gbDoorCreated.Controls.Add(this.rdVar0);
            this.gbDoorCreated.Controls.Add(this.pbVar1);
            this.gbDoorCreated.Controls.Add(this.rdVar1);
            this.gbDoorCreated.Location = new System.Drawing.Point(429, 139);
            this.gbDoorCreated.Name = "gbDoorCreated";
            this.gbDoorCreated.Size = new System.Drawing.Size(263, 162);
            this.gbDoorCreated.TabIndex = 6;
            this.gbDoorCreated.TabStop = false;
            this.gbDoorCreated.Text = "Door created";
            // 
            // pbVar0
            // 
            this.pbVar0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbVar0.Image = ((System.Drawing.Image)(resources.GetObject("pbVar0.Image")));
            this.pbVar0.InitialImage = null;
            this.pbVar0.Location = new System.Drawing.Point(26, 31);
            this.pbVar0.Name = "pbVar0";
            this.pbVar0.Size = new System.Drawing.Size(92, 92);
            this.pbVar0.TabIndex = 0;
            this.pbVar0.TabStop = false;
            this.pbVar0.Click += new System.EventHandler(this.pbVar0_Click);
            // 
            // rdVar0
            // 
            this.rdVar0.AutoSize = true;
            this.rdVar0.Location = new System.Drawing.Point(36, 129);
            this.rdVar0.Name = "rdVar0";
            this.rdVar0.Size = new System.Drawing.Size(73, 17);
            this.rdVar0.TabIndex = 3;
            this.rdVar0.TabStop = true;
            this.rdVar0.Text = "Varianta 1";
            this.rdVar0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdVar0.UseVisualStyleBackColor = true;
            // 
            // pbVar1
            // 
            this.pbVar1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbVar1.Image = ((System.Drawing.Image)(resources.GetObject("pbVar1.Image")));
            this.pbVar1.InitialImage = null;
            this.pbVar1.Location = new System.Drawing.Point(146, 31);
            this.pbVar1.Name = "pbVar1";
            this.pbVar1.Size = new System.Drawing.Size(92, 92);
            this.pbVar1.TabIndex = 0;
            this.pbVar1.TabStop = false;
            this.pbVar1.Click += new System.EventHandler(this.pbVar1_Click);
            // 
            // rdVar1
            // 
            this.rdVar1.AutoSize = true;
            this.rdVar1.Location = new System.Drawing.Point(156, 129);
            this.rdVar1.Name = "rdVar1";
            this.rdVar1.Size = new System.Drawing.Size(73, 17);
            this.rdVar1.TabIndex = 4;
            this.rdVar1.TabStop = true;
            this.rdVar1.Text = "Varianta 2";
            this.rdVar1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdVar1.UseVisualStyleBackColor = true;
            // 
            // btnSave
            // 
            this.btnSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSave.Location = new System.Drawing.Point(455, 393);
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(114, 36);
            this.btnSave.TabIndex = 8;
            this.btnSave.Text = "Save";
            this.btnSave.UseVisualStyleBackColor = true;
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(578, 393);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(114, 36);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // DoorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(704, 441);
            this.Controls.Add(this.gbExceptions);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.gbDoorTag);
            this.Controls.Add(this.gbDoorCreated);
            this.Controls.Add(this.btnSave);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DoorForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "TalriTor";
            this.Load += new System.EventHandler(this.DoorForm_Load);
            this.gbExceptions.ResumeLayout(false);
            this.gbDoorTag.ResumeLayout(false);
            this.gbDoorTag.PerformLayout();
            this.gbDoorCreated.ResumeLayout(false);
            this.gbDoorCreated.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbVar0)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbVar1)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TextBox txtRightSwing;
        private System.Windows.Forms.TextBox txtLeftSwing;
        private System.Windows.Forms.Label lblRight;
        private System.Windows.Forms.Label lblLeft;
        private System.Windows.Forms.Button btnSave;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox gbDoorCreated;
        private System.Windows.Forms.PictureBox pbVar1;
        private System.Windows.Forms.RadioButton rdVar1;
        private System.Windows.Forms.PictureBox pbVar0;
        private System.Windows.Forms.RadioButton rdVar0;
        private System.Windows.Forms.GroupBox gbDoorTag;
        private System.Windows.Forms.GroupBox gbExceptions;
        private System.Windows.Forms.Button btnRemoveExc;
        private System.Windows.Forms.Button btnAddExc;
        private System.Windows.Forms.ListView lvElements;
    }
}
