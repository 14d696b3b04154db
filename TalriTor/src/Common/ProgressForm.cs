/*
 * Shows a small topmost tool window with a label and a progress bar for work running in the
 * caller. The constructor shows the form at once. Increment and SetValue move the bar and, when a
 * format string is set, rewrite the label with the current value. Application.DoEvents pumps
 * messages only when the calling thread has a synchronization context. CloseForm fills the bar,
 * pauses and closes the window.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Threading;

namespace TalriTor.Common
{
    public class ProgressForm : Form
    {        
        private string format;


        /// <summary>
        /// Composite format whose {0} receives the bar value, so "{0} of 40" shows "3 of 40" at
        /// value 3; a null format leaves the label alone on later updates.
        /// </summary>
        public string Format
        {
            set
            {
                format = value;
            }
        }

        /// <summary>
        /// Treats any thread with a SynchronizationContext as the UI thread; on threads without
        /// one, every DoEvents call in this class is skipped.
        /// </summary>
        private bool IsCurrentThreadUI()
        {
            if (System.Threading.SynchronizationContext.Current != null)
            {
                return true;
            }
            return false;
        }


        public ProgressForm(string format, int max, string caption = "TalriTor", bool aDoEvents = true)
        {
            App.SetCurrentThreadCulture();

            this.format = format;

            InitializeComponent();

            this.ForeColor = Color.FromArgb(51, 51, 51);

            this.Text = caption;

            // With a null format the label shows the caption instead and keeps it.
            if (format != null)
            {
                label1.Text = String.Format(format, 0);
            }
            else
            {
                label1.Text = caption;
            }

            progressBar1.Minimum = 0;
            progressBar1.Maximum = max;
            progressBar1.Value = 0;           
            // Show is non-modal, so the constructor returns at once and the caller's work
            // continues.
            this.Show();

            if (aDoEvents && IsCurrentThreadUI())
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Adds to the current value and always asks for DoEvents; stepping past Maximum throws
        /// like any out-of-range SetValue.
        /// </summary>
        public void Increment(int value = 1)
        {
            SetValue(progressBar1.Value + value, true);            
        }

        /// <summary>
        /// A value of -1 is ignored. Any other value must lie in 0..Maximum, since
        /// ProgressBar.Value throws outside its range. DoEvents runs only when the value actually
        /// changed.
        /// </summary>
        public void SetValue(int value, bool aDoEvents = true)
        {
            if (value != -1)
            {
                int previous = progressBar1.Value;
                progressBar1.Value = value;
                if (format != null)
                {
                    label1.Text = String.Format(format, progressBar1.Value);
                }
                if (previous != value)
                {
                    if (aDoEvents && IsCurrentThreadUI())
                    {
                        Application.DoEvents();
                    }
                }
            }
            
        }

        /// <summary>
        /// Maximum is set before Value so that a value above the old maximum is accepted; this
        /// overload neither updates the label nor pumps messages.
        /// </summary>
        public void SetValue(int value, int max)
        {
            progressBar1.Maximum = max;
            progressBar1.Value = value;
        }


        /// <summary>
        /// Repaint and DoEvents happen only on a thread with a synchronization context, but the 300
        /// ms sleep blocks whichever thread calls this.
        /// </summary>
        public void Finish()
        {
            progressBar1.Value = progressBar1.Maximum;
            if (IsCurrentThreadUI())
            {
                progressBar1.Refresh();
                Application.DoEvents();
            }          
            Thread.Sleep(300);
        }

        /// <summary>
        /// Does nothing if the form is already hidden.
        /// </summary>
        public void CloseForm()
        {
            if (this.Visible)
            {
                this.InvokeOnUiThreadIfRequired(() =>
                    {
                        Finish();
                        this.Close();
                    });
            }
        }

        /* Dispose form */
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /* Form visual */
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ProgressBar progressBar1;
        private System.Windows.Forms.Label label1;

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgressForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            resources.ApplyResources(this.progressBar1, "progressBar1");
            this.progressBar1.Name = "progressBar1";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Name = "label1";
            // 
            // ProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
