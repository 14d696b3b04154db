/*
 * Contract for a Revit add-in module: register, unregister, add its ribbon button and refresh
 * localization.
 */
using Autodesk.Revit.UI;

namespace TalriTor.Common
{
    public interface IApp
    {
        void RegisterApp(UIControlledApplication a);
        void UnregisterApp(UIControlledApplication a);
        void AddCmdButton(RibbonPanel panel);
        void UpdateLocalization();
    }
}
