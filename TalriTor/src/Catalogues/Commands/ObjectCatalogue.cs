/*
 * Ribbon catalogue for objects, supplying the command id, localized title and tooltip, and icons
 * for its panel button.
 */
using System.Drawing;
using Autodesk.Revit.Attributes;
using static MelroBex.Addon;
using TalriTor.Properties;

namespace TalriTor.Catalogues.Commands
{
    [Transaction(TransactionMode.Manual)]
    public class ObjectCatalogue : BaseCatalogue
    {
        public override AddonCommand Command => AddonCommand.KBimTool_Objects;

        public override string ButtonName => "btnXObject";

        public override string ButtonTitle => LocalizedStrings.BtnObjectCatalogue;

        public override string ButtonTooltip => LocalizedStrings.BtnObjectTooltip;

        public override string ButtonHelpFile => null;

        /// <summary>
        /// The button bitmap comes from the family resource, while the icon comes from the object
        /// resource.
        /// </summary>
        public override Bitmap ButtonIcon => Resources.family;

        public override Icon Icon => Resources._object;
    }
}
