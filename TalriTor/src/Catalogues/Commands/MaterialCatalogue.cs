using System.Drawing;
using Autodesk.Revit.Attributes;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    /// <summary>
    /// Ribbon entry for the material catalogue; only the overrides differ from BaseCatalogue.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class MaterialCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Materials;

        /// <summary>
        /// Button names are identifiers on the panel and should stay distinct from the other
        /// catalogues' names.
        /// </summary>
        public override string ButtonName => "btnMaterial";

        public override string ButtonTitle => LocalizedStrings.BtnMaterialCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnMaterialTooltip;

        public override string ButtonHelpFile => null;

        public override Bitmap ButtonIcon => Resources.material;

        public override Icon Icon => Resources._material;
    }
}
