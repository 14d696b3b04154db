/*
 * Shows progress for a run split into phases. Show only records the caption and resets the phase
 * count. The form is created on the first NewPhase, and later phases reuse it with its format and
 * value reset. Hide closes and drops the form, so the next phase opens a new one.
 */
using TalriTor.Common;

namespace TalriTor.Addon
{
    class ProgressWindow : MelroBex.ProgressWindow
    {
        private string caption;
        private int phases;
        private int currentPhase;

        private ProgressForm theProgressForm;
        public ProgressForm ProgressForm
        {
            get { return theProgressForm; }
            set { theProgressForm = value; }
        }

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
            
            // Leaves a {0} slot after the title, followed by a percent sign, as the form's format.
            string titleOfForm = aPhaseTitle + " {0}%";
            if (ProgressForm != null)
            {
                ProgressForm.Format = titleOfForm;
                ProgressForm.SetValue(0, 100);
            }
            else
            {
                ProgressForm = new ProgressForm(titleOfForm, 100, caption, false);
            }

            return 0;
        }

        protected override bool SetValue(double aValue, double aMinValue, double aMaxValue)
        {
            if (ProgressForm == null) return true;
            // Maps the value to a 0 to 100 percentage of the range, then clamps it: 25 in a range
            // of 0 to 50 gives 50, while 60 gives 120, which becomes 100.
            int value = (int)((100 * (aValue - aMinValue)) / (aMaxValue - aMinValue));
            if (value < 0)
                value = 0;
            else if (value > 100)
                value = 100;

            ProgressForm.SetValue(value, false);
            return true;
        }

        protected override int Show(string aTitle, int aPhases)
        {
            caption = aTitle;
            phases = aPhases;
            currentPhase = 0;

            return 0;
        }
    }
}
