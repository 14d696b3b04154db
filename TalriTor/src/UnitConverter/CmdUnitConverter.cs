/*
 * Revit command that toggles the active document's units between the metric and imperial defaults
 * and then tells the user which system is now in use. It reads the display unit system, builds a
 * new Units object for the other system, writes it in one transaction and shows a message.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System.Windows.Forms;

namespace TalriTor.UnitConverter {
    [Transaction(TransactionMode.Manual)]
    public class CmdUnitConverter : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string
            message, ElementSet elements) {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // Units are switched to the defaults of the other display system.
            DisplayUnit du = doc.DisplayUnitSystem;
            Units units;
            string unitsMessage;
            // Metric units become imperial; any other value gets metric units.
            if (du != DisplayUnit.METRIC) {
                // A Units object built from a UnitSystem carries that system's default formats, so
                // any custom unit formats in the document are replaced.
                units = new Units(UnitSystem.Metric);
                unitsMessage = LocalizedStrings.MsgUnitMetric;
            } else {
                units = new Units(UnitSystem.Imperial);
                unitsMessage = LocalizedStrings.MsgUnitImperial;
            }

            // The command runs in Manual transaction mode, so the change needs its own
            // transaction. Disposing it without reaching Commit rolls the change back.
            using (Transaction t = new Transaction(doc)) {
                t.Start("SolveRia Unit Switcher");
                doc.SetUnits(units);
                t.Commit();
            }

            // Shown only after the commit, so the message appears only once the units have been
            // written.
            MessageBox.Show(unitsMessage, LocalizedStrings.Info,
                        MessageBoxButtons.OK, MessageBoxIcon.Information);

            return Result.Succeeded;
        }

    }
}
