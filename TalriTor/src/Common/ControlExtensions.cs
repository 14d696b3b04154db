/*
 * Runs an action on the control's UI thread: from another thread it is queued with BeginInvoke and
 * not awaited, and on the UI thread it runs at once.
 */
using System;
using System.Windows.Forms;

namespace TalriTor.Common
{
    public static class ControlExtensions
    {
        public static void InvokeOnUiThreadIfRequired(this Control control, Action action)
        {
            if (control.InvokeRequired)
            {
                control.BeginInvoke(action);
            }
            else
            {
                action();
            }
        }
    }
}
