/*
 * Enables a command only while the active document is a project and not a family; with no active
 * document, or in a family, it returns false.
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
