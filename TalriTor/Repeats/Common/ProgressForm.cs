/*
 * Shows a small top-most progress window without a control box, whose bar and label a caller
 * advances during a long-running operation. The constructor shows the window at once. Callers then
 * call Increment or SetValue, and finally CloseForm, which fills the bar, pauses briefly and
 * closes the window. Pending window messages are pumped with Application.DoEvents only when the
 * calling thread has a SynchronizationContext, so repainting depends on which thread makes the
 * calls.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace TalriTor.Common
{
    public class ProgressForm : Form
    {
        /// <summary>
        /// label format - one {0} parameter is replaced with progressbar.Value
        /// </summary>
        string format;
        public string Format { set { format = value; } }

        /// <summary>
        /// Treats any non-null SynchronizationContext as the UI thread; with none set, callers skip
        /// DoEvents.
        /// </summary>
        private bool IsCurrentThreadUI()
        {
            // Got to be careful with this, because in Revit, the Main (UI) thread is not a thread with a UI SynchronizationContext
            if (System.Threading.SynchronizationContext.Current != null)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Creates and shows the progress window
        /// </summary>
        /// <param name="format">label format - one {0} parameter is replaced with progressbar.Value</param>
        /// <param name="max">maximum value of the progressbar</param>
        /// <param name="caption">title of the window - e.g. "TalriTor"</param>
        /// <param name="aDoEvents">process pending window messages after the window is shown</param>
        public ProgressForm(string format, int max, string caption = "TalriTor", bool aDoEvents = true)
        {
            App.SetCurrentThreadCulture();
            this.format = format;

            this.InitializeComponent();

            this.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.Text = caption;
            // With a null format the label shows the caption instead; for example, the format
            // "Item {0}" starts as "Item 0".
            this.label1.Text = format == null ? caption : string.Format(format, 0);
            this.progressBar1.Minimum = 0;
            this.progressBar1.Maximum = max;
            this.progressBar1.Value = 0;

            this.Show();

            if (aDoEvents && IsCurrentThreadUI())
            {
                System.Windows.Forms.Application.DoEvents();
            }
        }

        public void Increment(int value = 1)
        {
            SetValue(this.progressBar1.Value + value);
        }

        public void SetValue(int value, bool aDoEvents = true)
        {
            // A value of -1 is ignored entirely, leaving the bar, label and message pump
            // unchanged. A value outside 0..Maximum makes the ProgressBar setter throw.
            if (value != -1)
            {
                int oldValue = this.progressBar1.Value;
                this.progressBar1.Value = value;
                if (null != format)
                {
                    this.label1.Text = string.Format(format, this.progressBar1.Value);
                }
                // Messages are pumped only when the value actually changed, so repeating an
                // identical value does not call DoEvents.
                if (((oldValue != value) && (aDoEvents)) && IsCurrentThreadUI())
                {
                    System.Windows.Forms.Application.DoEvents();
                }
            }
        }

        public void SetValue(int value, int max)
        {
            // Maximum is set before Value so that a value above the old maximum is accepted; this
            // overload neither updates the label nor pumps messages.
            this.progressBar1.Maximum = max;
            this.progressBar1.Value = value;
        }

        public void Finish()
        {
            this.progressBar1.Value = this.progressBar1.Maximum;
            if (IsCurrentThreadUI())
            {
                this.progressBar1.Refresh();
                System.Windows.Forms.Application.DoEvents();
            }
            // Blocks the calling thread for 300 ms after the bar is filled, keeping the full bar
            // on screen before CloseForm closes the window.
            System.Threading.Thread.Sleep(300);
        }

        public void CloseForm()
        {
            if (this.Visible)
                ControlExtensions.InvokeOnUiThreadIfRequired(this, new Action(() => { Finish(); this.Close(); }));
        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private ProgressBar progressBar1;
        private Label label1;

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

        #endregion

    }
}
