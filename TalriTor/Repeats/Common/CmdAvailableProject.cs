/*
 * Enables a command only when an active document exists and it is not a family document; with no
 * active document the command stays disabled.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace TalriTor.Common

{
    public class CmdAvailableProject : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument == null)
                return false;

            if (!applicationData.ActiveUIDocument.Document.IsFamilyDocument)
                return true;

            return false;
        }
    }
}
