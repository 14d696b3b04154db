/*
 * Adds the unit-switch button to a ribbon panel and keeps its label and tooltip in the current
 * language. AddCmdButton creates a push button bound to CmdUnitConverter and gives it an image and
 * an availability class. It attaches help only when the help file exists, then fills in the
 * localized text. RegisterApp and UnregisterApp do nothing.
 */
using Autodesk.Revit.UI;
using TalriTor.Common;

namespace TalriTor.UnitConverter {
    public class AppUnitConverter : IApp {
        readonly string btnName = "btnUnitConverter";
        readonly string btnHelpFile = "";
        /// <summary>
        /// Stays null until AddCmdButton runs, and UpdateLocalization checks for that, so calling
        /// it earlier has no effect.
        /// </summary>
        PushButton mainButton = null;

        public AppUnitConverter() {
        }

        public void AddCmdButton(RibbonPanel panel)  {
            mainButton = panel.AddItem(new PushButtonData(btnName, btnName,
                Settings.Instance.CurrentAssembly, typeof(CmdUnitConverter)
                .FullName)) as PushButton;
            mainButton.LargeImage = Utils.ConvertFromImage(Properties.Resources.unitConverter);
            // Revit asks CmdAvailableFamily whether the button is enabled in the current context.
            mainButton.AvailabilityClassName = typeof(CmdAvailableFamily)
                .FullName;

            if (System.IO.File.Exists(btnHelpFile)) {
                ContextualHelp help = new ContextualHelp(ContextualHelpType.ChmFile,
                    btnHelpFile);
                mainButton.SetContextualHelp(help);
            }

            this.UpdateLocalization();
        }

        public void RegisterApp(UIControlledApplication a)  {
        }

        public void UnregisterApp(UIControlledApplication a) {
        }

        public void UpdateLocalization() {
            if (mainButton != null) {
                mainButton.ItemText = LocalizedStrings.BtnUnitSwitcher;
                mainButton.ToolTip = LocalizedStrings.BtnUnitSwitcherTooltip;
            }
        }
    }
}
