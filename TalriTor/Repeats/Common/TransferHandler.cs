/*
 * Answers Revit's duplicate-type-name prompt during a type copy by keeping the destination
 * document's types.
 */
using Autodesk.Revit.DB;

namespace TalriTor.Common
{
    public class TransferHandler : IDuplicateTypeNamesHandler
    {
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
