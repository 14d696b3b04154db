/*
 * Enables a command only while the active document is a family document; with no active document,
 * or with a project open, it returns false.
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
