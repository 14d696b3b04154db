/*
 * Ribbon button definition for the data verification command: a fixed button name, a two-line
 * title, icons from Resources and a localized tooltip, run under manual transaction mode.
 */
using System.Drawing;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    internal class DataVerificationCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_DataVerification;

        public override string ButtonName => "btnDataVerification";

        public override string ButtonTitle => "Data\rVerification";

        /// <summary>
        /// Uses the cadastre tooltip text, not a key of its own.
        /// </summary>
        public override string ButtonTooltip => LocalizedStrings.BtnCatastreTooltip;

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.data_verification_32x32;

        public override System.Drawing.Icon Icon => Resources._cadastre;
    }
}
