/*
 * Drives a ProgressForm through progress phases. Show only records the caption and resets the
 * phase counter; the form is made on the first NewPhase. SetValue turns raw values into a clamped
 * percentage, and Hide or Close shuts the form and forgets it.
 */
using static MelroBex.Addon;
using TalriTor.Common;

namespace TalriTor.Addon
{
    class ProgressWindow : MelroBex.ProgressWindow
    {
        #region Overrides of ProgressWindow

        public ProgressForm ProgressForm { get; set; }

        protected override int Hide()
        {
            if (ProgressForm != null)
            {
                ProgressForm.CloseForm();
                ProgressForm = null;
            }
            return 0;
        }

        public void Close()
        {
            Hide();
        }

        protected override int NewPhase(string aPhaseTitle)
        {
            currentPhase++;
            string format = aPhaseTitle + " {0}%";
            // A form that still exists is reused and reset to 0; otherwise a new one is made with
            // the caption stored by Show.
            if (ProgressForm != null && !ProgressForm.IsDisposed)
            {
                ProgressForm.Format = format;
                ProgressForm.SetValue(0, 100);
            }
            else
            {
                ProgressForm = new ProgressForm(format, 100, caption, false);
            }

            return 0;
        }

        protected override bool SetValue(double aValue, double aMinValue, double aMaxValue)
        {
            // With no form yet, progress is ignored and true is still returned.
            if (ProgressForm == null)
                return true;

            // The value is scaled over its range and clamped: 25 with min 0 and max 50 gives 50,
            // and 60 gives 120, clamped to 100.
            int percent = (int) (100 * (aValue - aMinValue) / (aMaxValue - aMinValue));
            if (percent < 0)
                percent = 0;
            else if (percent > 100)
                percent = 100;

            ProgressForm.SetValue(percent, false);
            return true;
        }

        protected override int Show(string aTitle, int aPhases)
        {
            caption = aTitle;
            phases = aPhases;
            currentPhase = 0;
            return 0;
        }

        private string caption;
        private int phases;
        private int currentPhase;

        #endregion
    }
}
