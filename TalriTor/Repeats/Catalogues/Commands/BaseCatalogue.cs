/*
 * Base for ribbon commands that open a catalogue. A concrete subclass supplies the command and the
 * button's name, title, tooltip, help file and icons. CreateButton adds the button to a panel and
 * keeps it, UpdateLocalizations later refreshes its text and help, and Execute opens the
 * subclass's catalogue through the main app.
 */
using System;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using System.IO;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Electrical;
using TalriTor.Common;
using System.Windows.Media;
using MelroBex.Addon;
using MelroBex.Catalogues;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    public abstract class BaseCatalogue : IExternalCommand, IButton
    {
        public abstract AddonCommand Command { get; }

        public abstract string ButtonName { get; }
        public abstract string ButtonTitle { get; }
        public abstract string ButtonTooltip { get; }
        public abstract string ButtonHelpFile { get; }
        public abstract System.Drawing.Bitmap ButtonIcon { get; }
        public abstract System.Drawing.Icon Icon { get; }

        public virtual bool HasSeparatorBefore { get { return false; } }

        /// <summary>
        /// GetType gives the concrete subclass, so the button points Revit at that class rather
        /// than at this abstract one.
        /// </summary>
        public string CommandName { get { return this.GetType().FullName; } }


        protected RibbonItem btn;

        /// <summary>
        /// Does nothing until CreateButton has stored the button; unlike creation, it clears the
        /// help when the file is missing, so a stale link is not kept.
        /// </summary>
        public virtual void UpdateLocalizations()
        {
            if (this.btn != null)
            {
                this.btn.ToolTip = this.ButtonTooltip;
                this.btn.ItemText = this.ButtonTitle;
                if (ButtonHelpFile != null && File.Exists(ButtonHelpFile))
                {
                    ContextualHelp ch = new ContextualHelp(ContextualHelpType.ChmFile, ButtonHelpFile);
                    this.btn.SetContextualHelp(ch);
                }
                else
                {
                    this.btn.SetContextualHelp(null);
                }
            }
        }

        internal void CreateButton(RibbonPanel toPanel)
        {
            PushButtonData pb = new PushButtonData(ButtonName, ButtonTitle, TalriTor.Common.Settings.Instance.CurrentAssembly, CommandName);
            pb.ToolTip = this.ButtonTooltip;
            pb.LargeImage = TalriTor.Common.Utils.ConvertFromImage(ButtonIcon);

            // The button's availability is decided by the CmdAvailableProject class, named by its
            // full type name.
            pb.AvailabilityClassName = typeof(TalriTor.Common.CmdAvailableProject).FullName;

            if (ButtonHelpFile != null && File.Exists(ButtonHelpFile))
            {
                ContextualHelp ch = new ContextualHelp(ContextualHelpType.ChmFile, ButtonHelpFile);
                pb.SetContextualHelp(ch);
            }

            btn = toPanel.AddItem(pb);
        }

        public virtual Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            try
            {
                App.mainApp.OpenCatalogue(this.Command);
                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // Any exception becomes a failed result carrying its message, which Revit reports
                // instead of letting the exception escape the command.
                message = e.Message;
                return Result.Failed;
            }

        }
    }
}
