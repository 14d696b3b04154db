/*
 * Registers a Revit external command with manual transactions that does nothing and always reports
 * success.
 */
using Autodesk.Revit.UI;

namespace TalriTor
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class TestCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            return Result.Succeeded;
        }
    }
}
