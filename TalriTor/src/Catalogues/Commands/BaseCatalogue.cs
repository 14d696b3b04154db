/*
 * Base for ribbon buttons that open a catalogue. CreateButton builds a push button from the
 * abstract name, title, tooltip, icon and help file and keeps the ribbon item. UpdateLocalizations
 * later refreshes its text and help. When clicked, Execute asks the main app to open the
 * subclass's Command and reports any exception back to Revit as a failure. ReportCatalogue is one
 * concrete button.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using static MelroBex.Addon;
using TalriTor.Common;
using TalriTor.Properties;
using System;
using System.Drawing;
using System.IO;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    public abstract class BaseCatalogue : IButton, IExternalCommand
    {
        protected RibbonItem btn;

        public abstract AddonCommand Command { get; }
        public abstract string ButtonName { get; }
        public abstract string ButtonTitle { get; }
        public abstract string ButtonTooltip { get; }
        public abstract string ButtonHelpFile { get; }
        public abstract Bitmap ButtonIcon { get; }
        public abstract Icon Icon { get; }

        public virtual bool HasSeparatorBefore => false;


        /// <summary>
        /// The full type name of the concrete subclass is what PushButtonData records as the
        /// command class to run when clicked.
        /// </summary>
        public string CommandName => GetType().FullName;

        public virtual void UpdateLocalizations()
        {
            // Before CreateButton has run, btn is null and this does nothing.
            if (btn != null)
            {
                btn.ToolTip = ButtonTooltip;
                btn.ItemText = ButtonTitle;
                if (ButtonHelpFile != null && File.Exists(ButtonHelpFile))
                {
                    ContextualHelp contextualHelp = new ContextualHelp(ContextualHelpType.ChmFile, ButtonHelpFile);
                    btn.SetContextualHelp(contextualHelp);
                }
                else
                {
                    // Help is cleared when no help file exists, so a file removed since creation
                    // is no longer offered.
                    btn.SetContextualHelp(null);
                }
            }
        }

        internal void CreateButton(Autodesk.Revit.UI.RibbonPanel toPanel)
        {
            PushButtonData pushButtonData = new PushButtonData(ButtonName, ButtonTitle, Common.Settings.Instance.CurrentAssembly, CommandName);
            pushButtonData.ToolTip = ButtonTooltip;
            pushButtonData.LargeImage = Utils.ConvertFromImage(ButtonIcon);
            
            // Button availability is decided by CmdAvailableProject.
            pushButtonData.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

            if (ButtonHelpFile != null && File.Exists(ButtonHelpFile))
            {
                ContextualHelp contextualHelp = new ContextualHelp(ContextualHelpType.ChmFile, ButtonHelpFile);
                pushButtonData.SetContextualHelp(contextualHelp);
            }

            btn = toPanel.AddItem(pushButtonData);
        }

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                App.mainApp.OpenCatalogue(Command);
                return Result.Succeeded;
            }
            catch (Exception exc)
            {
                // The exception message goes into Revit's message parameter so it is shown with
                // the failed result.
                message = exc.Message;
                return Result.Failed;
            }
        }
    }

    /// <summary>
    /// Opens the reports catalogue, with an empty tooltip, no help file and a separator before its
    /// button.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class ReportCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Reports;

        public override string ButtonName => "btnReport";

        public override string ButtonTitle => "Bill of Materials";

        public override string ButtonTooltip => "";

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.reports_32x32;

        public override Icon Icon => Resources._cadastre;

        public override bool HasSeparatorBefore => true;
    }
}
