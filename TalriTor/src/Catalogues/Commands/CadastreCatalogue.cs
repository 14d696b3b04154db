/*
 * Ribbon catalogue for the cadastre tool: it supplies the command id, localized title and tooltip,
 * and icons that BaseCatalogue uses to build its button.
 */
using Autodesk.Revit.Attributes;
using TalriTor.Catalogues.Commands;
using System.Drawing;
using static MelroBex.Addon;
using TalriTor.Catalogues.Commands.Cadastre;

namespace TalriTor.Catalogues.Commands
{
    /// <summary>
    /// Manual transaction mode means the command opens its own Revit transactions.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CadastreCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Cadastre;

        public override string ButtonName => "btnZCadastre";

        public override string ButtonTitle => LocalizedStrings.BtnCatastreCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnCatastreTooltip;

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Properties.Resources.cadastre;

        public override Icon Icon => Properties.Resources._cadastre;

        /// <summary>
        /// Makes CatalogueManager add a panel separator before this button.
        /// </summary>
        public override bool HasSeparatorBefore => true;
    }
}
