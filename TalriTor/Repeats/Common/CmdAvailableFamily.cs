/*
 * Enables a command only when an active document exists and it is a family document; the selected
 * categories play no part in the decision.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;

namespace TalriTor.Common

{
    public class CmdAvailableFamily : IExternalCommandAvailability
    {
        public bool IsCommandAvailable(UIApplication applicationData, CategorySet selectedCategories)
        {
            if (applicationData.ActiveUIDocument == null)
                return false;
            
            if (applicationData.ActiveUIDocument.Document.IsFamilyDocument)
                return true;

            return false;
        }
    }
}
