using Autodesk.Revit.DB;

namespace TalriTor.SetPrinter {
    public partial class PrintMgr {
        /// <summary>
        /// Makes the document's print setup of this name the current one; an unknown name leaves
        /// the current setup as it is.
        /// </summary>
        void SetPrintSetting(string name) {
            foreach (ElementId id in doc.GetPrintSettingIds()) {
                var printSetting = doc.GetElement(id) as PrintSetting;
                if (printSetting != null && printSetting.Name == name) {
                    printManager.PrintSetup.CurrentPrintSetting = printSetting;
                    return;
                }
            }
        }
    }
}
