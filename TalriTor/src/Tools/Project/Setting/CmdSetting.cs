/*
 * Revit command that opens the add-in's settings dialog for the active document. The thread
 * culture is set before the form is created, so the form is built under that culture.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace TalriTor.Tools.Project.Setting {
    [Transaction(TransactionMode.Manual)]
    public class CmdSetting : IExternalCommand {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements) {
            UIApplication uiApp = commandData.Application;
            UIDocument uiDoc = uiApp.ActiveUIDocument;
            Autodesk.Revit.ApplicationServices.Application app = uiApp.Application;
            Document doc = uiDoc.Document;

            App.SetCurrentThreadCulture();
            SettingForm settingForm = new SettingForm(app, doc);
            // ShowDialog blocks until the form closes. Its result is ignored, and Succeeded is
            // returned either way.
            settingForm.ShowDialog();

            return Result.Succeeded;
        }
    }
}
