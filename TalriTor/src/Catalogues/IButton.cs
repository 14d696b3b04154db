/*
 * Describes what a ribbon button needs: name, caption, tooltip, help file, icon and command.
 */
using System.Drawing;

namespace TalriTor.Catalogues
{
    internal interface IButton
    {
        string ButtonName { get; }
        string ButtonTitle { get; }
        string ButtonTooltip { get; }
        string ButtonHelpFile { get; }
        Bitmap ButtonIcon { get; }
        string CommandName { get; }
    }
}
