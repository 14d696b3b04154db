/*
 * Abstract base for ribbon tools that are both a button description and a Revit external command
 * with manual transactions; subclasses supply the button texts, help file, icon and Execute.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Catalogues;
using System.Drawing;

namespace TalriTor.Tools
{
    [Transaction(TransactionMode.Manual)]
    public abstract class BaseTool : IButton, IExternalCommand
    {
        public abstract string ButtonName { get; }
        public abstract string ButtonTitle { get; }
        public abstract string ButtonTooltip { get; }
        public abstract string ButtonHelpFile { get; }
        public abstract Bitmap ButtonIcon { get; }

        /// <summary>
        /// Resolves to the runtime subclass's full name, the class name a ribbon button needs to
        /// run it.
        /// </summary>
        public string CommandName => GetType().FullName;

        public abstract Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }
}
