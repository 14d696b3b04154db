using Autodesk.Revit.DB;
using System.Windows.Forms;

namespace TalriTor.Common
{
    /// <summary>
    /// Returning UseDestinationTypes keeps the existing types in the target document when names
    /// clash during a copy, so nothing is overwritten and no dialog appears.
    /// </summary>
    public class TransferHandler : IDuplicateTypeNamesHandler
    {
        /// <summary>
        /// Default handler for transfer types. No user alert.
        /// </summary>
        public DuplicateTypeAction OnDuplicateTypeNamesFound(DuplicateTypeNamesHandlerArgs args)
        {
            return DuplicateTypeAction.UseDestinationTypes;
        }
    }
}
