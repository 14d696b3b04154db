using System.Collections.Generic;

using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

using TalriTor.Common;
using TalriTor.Tools;

using Autodesk.Revit.ApplicationServices;

namespace TalriTor
{
  /// <summary>
  /// Application manager
  /// </summary>
  public class AppManager
  {
    private List<IApp> projectApps;
    private List<IApp> familyApps;
    private IApp settingApp;

    /// <summary>
    /// Create with the project tools and the family tools
    /// </summary>
    public AppManager()
    {
      this.projectApps = new List<IApp> { new DoorOrientation.AppDoorOrientation(), new LayersTag.AppLayersTag(), new Tools.Project.WindowSill.AppWindowSill() };
      this.familyApps = new List<IApp> { new UnitConverter.AppUnitConverter() };
    }

    /// <summary>
    /// Update localizations in all applications
    /// </summary>
    public void UpdateLocalizations()
    {
      // The setting app exists only after SetSetting, so it is null-checked.
      foreach (IApp app in this.projectApps) { app.UpdateLocalization(); }
      foreach (IApp app in this.familyApps) { app.UpdateLocalization(); }
      if (settingApp != null) { settingApp.UpdateLocalization();}
    }

    /// <summary>
    /// Register all applications
    /// </summary>
    /// <param name="a"></param>
    public void RegisterAll(UIControlledApplication a)
    {
      // Only project apps are registered; family apps and the setting app are never registered
      // here.
      foreach (IApp app in this.projectApps) { app.RegisterApp(a); }
    }

    /// <summary>
    /// UnRegister all applications
    /// </summary>
    /// <param name="a"></param>
    public void UnRegisterAll(UIControlledApplication a)
    {
      // Must mirror RegisterAll so every registered project app is unregistered on shutdown.
      foreach (IApp app in this.projectApps) { app.UnregisterApp(a); }
    }

    /// <summary>
    /// Setup buttons in projects panel
    /// </summary>
    /// <param name="panel"></param>
    public void SetProjectButtons(RibbonPanel panel)
    {
      foreach (IApp app in this.projectApps) { app.AddCmdButton(panel); }
    }

    /// <summary>
    /// Setup buttons in family panel
    /// </summary>
    /// <param name="panel"></param>
    public void SetFamilyButtons(RibbonPanel panel)
    {
      foreach (IApp app in this.familyApps) { app.AddCmdButton(panel); }
    }

    /// <summary>
    /// Setup buttons in settings panel
    /// </summary>
    /// <param name="panel"></param>
    public void SetSetting(RibbonPanel panel)
    {
      // Each call makes a new setting tool and replaces the previous one, so it is meant to run
      // once per panel.
      this.settingApp = new TalriTor.Tools.SettingTool();
      this.settingApp.AddCmdButton(panel);
    }


  }
}
