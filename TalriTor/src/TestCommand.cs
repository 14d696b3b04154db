/*
 * Registers a manual-transaction external command whose Execute does nothing and always reports
 * success.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Common;

namespace TalriTor
{
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class TestCommand : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {   
            return Result.Succeeded;
        }
    }
}
