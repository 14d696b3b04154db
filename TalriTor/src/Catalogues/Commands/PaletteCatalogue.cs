/*
 * Ribbon catalogue for the palette command, supplying its command id, localized title and tooltip,
 * and icons for its panel button.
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
    public class PaletteCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_RALs;

        public override string ButtonName => "btnYPalette";

        public override string ButtonTitle => LocalizedStrings.BtnPaletteCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnPaletteTooltip;

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.palette;

        public override Icon Icon => Resources._palette;
    }
}
