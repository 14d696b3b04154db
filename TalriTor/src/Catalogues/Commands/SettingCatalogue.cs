/*
 * Ribbon catalogue for project settings, placed last on the panel after a separator.
 */
using System.Drawing;
using Autodesk.Revit.Attributes;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class SettingCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Settings;

        public override string ButtonName => "btnSetting";

        /// <summary>
        /// The title and tooltip are fixed literals rather than LocalizedStrings values.
        /// </summary>
        public override string ButtonTitle => "Project\rSettings";

        public override string ButtonTooltip => "";

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.settings;

        public override Icon Icon => Resources._settings;

        /// <summary>
        /// Makes CatalogueManager add a separator before this button.
        /// </summary>
        public override bool HasSeparatorBefore => true;
    }
}
