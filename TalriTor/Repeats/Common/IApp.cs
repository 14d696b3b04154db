/*
 * Contract for a tool: register with Revit, add its ribbon button, refresh its texts.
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
