/*
 * Describes one ribbon button: its texts, help file, icon and the command it runs.
 */
using System.Drawing;

namespace TalriTor.Catalogues
{
  interface IButton
  {
    string ButtonName { get; }
    string ButtonTitle { get; }
    string ButtonTooltip { get; }
    string ButtonHelpFile { get; }
    Bitmap ButtonIcon { get; }
    string CommandName { get; }
  }
}
