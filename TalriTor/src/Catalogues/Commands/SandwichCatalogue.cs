/*
 * Ribbon catalogue for sandwiches, supplying the command id, localized title and tooltip, and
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
    public class SandwichCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Sandwiches;

        public override string ButtonName => "btnSandwich";

        public override string ButtonTitle => LocalizedStrings.BtnSandwichCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnSandwichTooltip;

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.sandwich;

        public override Icon Icon => Resources._sandwich;
    }
}
