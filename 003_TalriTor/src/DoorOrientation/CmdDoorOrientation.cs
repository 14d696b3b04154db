using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.Attributes;

namespace TalriTor.DoorOrientation
{
    [Transaction(TransactionMode.Manual)]
    public class CmdDoorOrientation : IExternalCommand
    {
        /// <summary>
        /// Returns success without touching the document. Door values are written by DoorUpdater,
        /// not by this command.
        /// </summary>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Result.Succeeded;
        }
    }
}
