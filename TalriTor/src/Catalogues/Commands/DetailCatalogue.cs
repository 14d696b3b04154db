/*
 * Ribbon catalogue for CAD details, supplying the command id, localized title and tooltip, and
 * icons for its panel button.
 */
using System.Drawing;
using Autodesk.Revit.Attributes;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    /// <summary>
    /// Manual transaction mode means the command opens its own Revit transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class DetailCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_CADDetails;

        public override string ButtonName => "btnDetail";

        public override string ButtonTitle => LocalizedStrings.BtnDetailCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnDetailTooltip;

        /// <summary>
        /// No help file is set for this button.
        /// </summary>
        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.detail;

        public override Icon Icon => Resources._detail;
    }
}
