/*
 * Tells Revit copy operations to keep the destination document's types whenever type names
 * collide.
 */
using Autodesk.Revit.DB;

namespace torderel.Model.Revit
{
    public class TransferHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
