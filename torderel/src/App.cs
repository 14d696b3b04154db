using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using System;

namespace torderel
{
    /// <summary>
    /// Start of the anchor module: one ribbon button that runs AnchorCommand. Lang and Region choose
    /// texts, parameter names and design methods in the whole module.
    /// </summary>
    public class App : IExternalApplication
    {
        /// <summary>
        /// "cs", "de", "es"; anything else is English.
        /// </summary>
        public static string Lang { get; set; } = "cs";

        /// <summary>
        /// "CZ", "AT" or "ES"; anything else gets the EN design method.
        /// </summary>
        public static string Region { get; set; } = "CZ";

        public Result OnStartup(UIControlledApplication application)
        {
            RibbonPanel panel = application.CreateRibbonPanel(AnchorSettings.Instance.Strings["STR_PANEL"]);
            PushButtonData data = new PushButtonData("torderel.Anchors", AnchorSettings.Instance.Strings["STR_BUTTON"], typeof(App).Assembly.Location, typeof(AnchorCommand).FullName);
            panel.AddItem(data);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }
    }
}
