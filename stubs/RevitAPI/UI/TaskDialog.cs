// Stand-in for Revit's TaskDialog: the answer comes from a hook a host can set; with no host the
// dialog is written to the console and answered with its first button (OK/Yes/Close).
using System;

namespace Autodesk.Revit.UI
{
    /// <summary>
    /// Mirrors Revit's TaskDialog button flags, result codes and Show overloads, and sends every
    /// Show through Hook when a host has set one.
    /// </summary>
    [Flags]
    public enum TaskDialogCommonButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Retry = 4,
        Yes = 6,
        No = 7,
        Close = 8,
    }

    public enum TaskDialogIcon
    {
        TaskDialogIconNone = 0,
        TaskDialogIconWarning = 1,
    }

    public partial class TaskDialog
    {
        /// <summary>Host hook: shows the dialog and returns the user's answer.</summary>
        public static Func<TaskDialog, TaskDialogResult> Hook;

        public TaskDialog(string title) { Title = title; }

        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public string MainInstruction { get; set; }
        public string MainContent { get; set; }
        public TaskDialogIcon MainIcon { get; set; }
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.Close;
        public TaskDialogResult DefaultButton { get; set; }

        public static TaskDialogResult Show(string title, string mainInstruction) => new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public static TaskDialogResult Show(string title, string mainInstruction, TaskDialogCommonButtons buttons) => new TaskDialog(title) { MainInstruction = mainInstruction, CommonButtons = buttons }.Show();

        public TaskDialogResult Show()
        {
            if (Hook != null)
            {
                return Hook(this);
            }
            Console.WriteLine("[{0}] {1} {2}", Title, MainInstruction, MainContent);
            // Unlike Revit, where the user can only pick a button the dialog shows, this stub
            // returns DefaultButton even when it is not in CommonButtons, and Yes|No gives Yes.
            if (DefaultButton != TaskDialogResult.None) return DefaultButton;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Ok)) return TaskDialogResult.Ok;
            if (CommonButtons.HasFlag(TaskDialogCommonButtons.Yes)) return TaskDialogResult.Yes;
            return TaskDialogResult.Close;
        }
    }
}
