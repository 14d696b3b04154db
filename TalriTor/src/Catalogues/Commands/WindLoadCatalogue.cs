/*
 * Ribbon catalogue for the wind load generator, supplying the command id, title, tooltip and icons
 * for its panel button.
 */
using System.Drawing;
using Autodesk.Revit.Attributes;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class WindLoadCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_WindLoad;

        public override string ButtonName => "btnWindLoad";

        /// <summary>
        /// The title and tooltip are fixed literals, unlike the LocalizedStrings values most
        /// catalogues use.
        /// </summary>
        public override string ButtonTitle => "Wind Load\rGenerator";

        public override string ButtonTooltip => "Wind load generator tool.";

        /// <summary>
        /// No help file is set for this button.
        /// </summary>
        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.windload;

        public override Icon Icon => Resources._windload;
    }
}
