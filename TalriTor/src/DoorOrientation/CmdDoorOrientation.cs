using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace TalriTor.DoorOrientation
{
    [Transaction(TransactionMode.Manual)]
    public class CmdDoorOrientation : IExternalCommand
    {
        /// <summary>
        /// Opens the door settings dialog for the active document; saving it writes every door.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            new DoorForm(commandData.Application.ActiveUIDocument.Document).ShowDialog();
            return Result.Succeeded;
        }
    }
}
