/*
 * Adds a settings button that runs CmdSetting, with localized caption, tooltip and icon; it needs
 * no document events, so registering and unregistering do nothing.
 */
using Autodesk.Revit.UI;
using Autodesk.Revit.DB;
using TalriTor.Common;
using System.IO;
using TalriTor.Properties;
using TalriTor.Tools.Project.Setting;

namespace TalriTor.Tools
{
  public class SettingTool : IApp
  {
    private readonly string btnName = "btnSetting";
    private string btnHelpFile = "";

    public void RegisterApp(UIControlledApplication a)
    { }

    public void UnregisterApp(UIControlledApplication a)
    { }

    private PushButton mainButton;
    /// <summary>
    /// Contextual help is attached only if the help file exists on disk; availability is governed
    /// by CmdAvailableProject.
    /// </summary>
    public void AddCmdButton(RibbonPanel panel)
    {
      mainButton =
        panel.AddItem(new PushButtonData(btnName, LocalizedStrings.BtnSettings,
          Common.Settings.Instance.CurrentAssembly, typeof(CmdSetting).FullName)) as PushButton;

      mainButton.ToolTip = LocalizedStrings.BtnSettingsTooltip;
      mainButton.LargeImage = Common.Utils.ConvertFromImage(Resources.settings);
      mainButton.AvailabilityClassName = typeof(CmdAvailableProject).FullName;

      if (System.IO.File.Exists(btnHelpFile))
      {
        ContextualHelp ctxHelp = new ContextualHelp(ContextualHelpType.ChmFile, btnHelpFile);
        mainButton.SetContextualHelp(ctxHelp);
      }
    }

    /// <summary>
    /// Needs AddCmdButton to have run first, because mainButton is set there.
    /// </summary>
    public void UpdateLocalization()
    {
      mainButton.ItemText = LocalizedStrings.BtnSettings;
      mainButton.ToolTip = LocalizedStrings.BtnSettingsTooltip;
    }
  }
}
