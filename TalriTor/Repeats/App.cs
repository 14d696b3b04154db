using System;
using System.IO;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

using MelroBex;
using TalriTor.Common;
using TalriTor.Addon;
using TalriTor.Tools;
using TalriTor.PluginUpdater;

using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.ApplicationServices;
using System.Threading;
using System.Globalization;

namespace TalriTor
{
  /// <summary>
  /// Main class of the application
  /// </summary>
  class App : IExternalApplication
  {
    /// <summary>
    /// TalriTor - Revit tab name
    /// </summary>
    private const string BT_TAB = "Sellanex Steel";

    /// <summary>
    /// Current app
    /// </summary>
    public static App mainApp;

    /// <summary>
    /// Selected language
    /// </summary>
    public static string lang;

    /// <summary>
    /// Brand
    /// </summary>
    public static string brand;

    /// <summary>
    /// BT addon main instance
    /// </summary>
    private RevitAddon addon;

    /// <summary>
    /// Solveria application manager
    /// </summary>
    private AppManager appManager;
    private TalriTor.Catalogues.CatalogueManager catalogueManager;

    /// <summary>
    /// Revit version
    /// </summary>
    public static string revitVersion;
    public static string revitBuild;
    public static string revitRelease;

    /// <summary>
    /// Current plugin
    /// </summary>
    public static Plugin currentPlugin;

    private RibbonPanel cataloguePanel;
    private RibbonPanel projectToolPanel;
    private RibbonPanel familyToolPanel;
    private RibbonPanel settingPanel;

    // Hash of the active project
    int activeProjectHash = 0;

    static string updateZipFile;

    static NativeWindow mainWindow;

    internal static void SetCurrentThreadCulture()
    {
      string languageCode = GetCultureName(lang);
      CultureInfo culture = CultureInfo.GetCultureInfo(languageCode);
      Thread.CurrentThread.CurrentCulture = culture;
      Thread.CurrentThread.CurrentUICulture = culture;
    }

    /// <summary>
    /// Zip file with new update of the plugin
    /// </summary>
    public static string UpdateZipFile
    {
      get { return updateZipFile; }
      set { updateZipFile = value; }
    }

    /// <summary>
    /// Handle of the main Revit window, wrapped once on first use
    /// </summary>
    public static IWin32Window MainWindow
    {
      get
      {
        if (null == mainWindow)
        {
          mainWindow = new System.Windows.Forms.NativeWindow();
          mainWindow.AssignHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
        }
        return mainWindow;
      }
    }

    /// <summary>
    /// Executes on Revit start event.
    /// Creates the ribbon tab with buttons for the application manager.
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>
    public Result OnStartup(UIControlledApplication a)
    {
      // Set first so commands and events can reach this instance through App.mainApp.
      mainApp = this;

      // Initialize Revit events
      RevitEvent.Initialize();

      // Create the addon with its config file
      string path = Settings.Instance.CurrentAssemblyDir + "config.ini";
      addon = new RevitAddon(path);

      // Must run before addon.Init(brand), which reads brand, and before any localized ribbon text
      // is built from lang.
      SetLanguageBrand();
      revitVersion = a.ControlledApplication.VersionNumber;
      revitBuild = a.ControlledApplication.VersionBuild;
      revitRelease = a.ControlledApplication.VersionName;

      // Load the current plugin object
      LoadCurrentPlugin();

      // Runs after LoadCurrentPlugin and SetLanguageBrand so the addon starts with the brand and
      // plugin already set.
      addon.Init(brand);

      // Create tab bar
      CreateTab(a, BT_TAB);

      // Catalogues
      cataloguePanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelCatalogues);
      // The catalogue panel must exist before its commands are created, since CreateCommands adds
      // buttons to it.
      catalogueManager = new Catalogues.CatalogueManager();
      catalogueManager.CreateCommands(cataloguePanel);

      // Create setting panel
      settingPanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelSettings);

      // Create application manager
      this.appManager = new AppManager();

      // Register window applications
      this.appManager.RegisterAll(a);

      // Creates the setting tool and puts its button on the settings panel; ReloadLocalization
      // later retitles this panel.
      this.appManager.SetSetting(settingPanel);

      // Loaded at startup so the wind-load types resolve when first used; a missing file only
      // shows a message and startup goes on.
      LoadWindLoadLibrary();

      //Set the textures path saved in the settings to Revit.ini
      SetTexturesPath(Settings.Instance.TextureDir, a.ControlledApplication.VersionName);

      // Subscription failures are swallowed so the tab and panels stay usable without project
      // tracking.
      try
      {
        a.ControlledApplication.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(ControlledApplication_DocumentClosing);
        a.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(ControlledApplication_DocumentOpened);
        a.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(ControlledApplication_DocumentChanged);
        a.ViewActivated += new EventHandler<Autodesk.Revit.UI.Events.ViewActivatedEventArgs>(UIControlledApplication_ViewActivated);
      }
      catch { }

      return Result.Succeeded;
    }

    private void LoadWindLoadLibrary()
    {
      try {
        // The file name carries the Revit version number, so each Revit version needs its own
        // matching library in the assembly folder.
        string path = string.Format("{0}solveria-revit-anchor-{1}.dll", Settings.Instance.CurrentAssemblyDir, revitVersion);
        if (!File.Exists(path)) {
          MessageBox.Show("Cannot load wind load library!");
          return;
        }
        Assembly.LoadFrom(path);
        return;
      } catch(Exception e) {
        MessageBox.Show(e.Message);
      }
    }

    private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
    {
      if (e.Document != null)
      {
        if (!e.Document.IsFamilyDocument)
        {
          // The hash check stops ProjectOpened firing twice when ViewActivated has already
          // reported the same document.
          if (null != addon && activeProjectHash != e.Document.GetHashCode())
          {
            activeProjectHash = e.Document.GetHashCode();
            addon.ProjectOpened();
          }
        }
      }
    }
    
    private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
    {
      // if the last remaining Revit document is closing
      Autodesk.Revit.ApplicationServices.Application revitApp = sender as Autodesk.Revit.ApplicationServices.Application;
      if (null != revitApp)
      {
        // The closing document is still counted while it is being handled, so one left means none
        // after it, and the catalogue window is closed only then.
        if (1 >= revitApp.Documents.Size) {
          DisposeCatalogue();
        }
      }
      // Only the tracked project resets the hash; closing any other document leaves the active
      // project as it is.
      if (null != addon && e.Document.GetHashCode() == activeProjectHash)
      {
        activeProjectHash = 0;
        addon.ProjectClosed();
      }      
    }

    void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e) 
    {
      // Changes made by the plug-in's own settings saves are skipped, so the addon is not told
      // about changes it made itself.
      if (e.GetTransactionNames().Contains(TalriTor.Common.InfoGenerator.SettingsSaveTransactionName))
      { return; }

      if (e.GetTransactionNames().Contains(TalriTor.Addon.ProjectSettingsCS.SavingSettingsTransactionName))
      { return; }

      if (null != addon)
      {
        ICollection<ElementId> ids = e.GetModifiedElementIds();
        Document doc = e.GetDocument();

        // Only edits to project information or site location count as project-detail changes;
        // other element edits are ignored. Family documents have no project information.
        if (!doc.IsFamilyDocument && (ids.Contains(doc.ProjectInformation.Id) || ids.Contains(doc.SiteLocation.Id)))
        {
          addon.ProjectSettingsChanged(false);
        }
      }
    }

    void UIControlledApplication_ViewActivated(object sender, ViewActivatedEventArgs e)
    {
      // The catalogue window is closed on switching to a non-family view.
      if (e.Document == null || !e.Document.IsFamilyDocument)
      {
        DisposeCatalogue();
      }
      
      // A newly activated project document becomes the active project and the addon is told it
      // opened.
      if (null != addon && null != e.Document && !e.Document.IsFamilyDocument && e.Document.GetHashCode() != activeProjectHash)
      {
        activeProjectHash = e.Document.GetHashCode();
        addon.ProjectOpened();
      }
    }

    /// <summary>
    /// Executes on Revit shutdown event. 
    /// </summary>
    /// <param name="a"></param>
    /// <returns></returns>

    public Result OnShutdown(UIControlledApplication a)
    {
      // Dispose cefsharp window
      DisposeCatalogue();

      // Unregister applications (dialogs)
      this.appManager.UnRegisterAll(a);

      // Shutdown Revit events
      RevitEvent.Self.Shutdown();

      //HTTP server - kill it when application is shutdown
      addon.Dispose();

      //Run updater if necessary
      RunUpdater();


      // Runs after addon.Dispose so the HTTP server is stopped before any pending update is
      // installed.
      return Result.Succeeded;
    }

    /// <summary>
    /// Deactivate catalogue and close cef window
    /// </summary>
    public void DisposeCatalogue()
    {
      if (null != addon)
      {
        addon.CloseCefWindow();
      }
    }

    /// <summary>
    /// Show catalogue in cef window
    /// </summary>
    /// <param name="catalogue"></param>
    public void OpenCatalogue(MelroBex.Addon.AddonCommand catalogue)
    {
      if (null != addon)
      {
        addon.OpenCatalogue(catalogue);
      }
    }

    /// <summary>
    /// Open catalogue base page in cef window
    /// </summary>
    public void ShowCatalogue()
    {
      if (null != addon)
      {
        // Wrapped in an action raised through RevitEvent, so the window is shown from Revit's
        // event context rather than the caller's thread.
        Action<UIApplication> action = (application) =>
        {
          addon.ShowCefWindow();
        };
        RevitEvent.Raise(action);
      }
    }

    /// <summary>
    /// Returns the addon's progress form reset to the given text and maximum,
    /// or a new progress form if the addon has none
    /// </summary>
    /// <param name="text"></param>
    /// <param name="max"></param>
    /// <returns></returns>
    public ProgressForm GetProgress(string text, int max)
    {
      if (null != addon)
      {
        // The addon's shared form is reused and reset to value 0 of max; a new form is made only
        // when the addon has none.
        var progressForm = addon.GetProgressForm();

        if (progressForm == null)
        {
          return new ProgressForm(text, max, "TalriTor", true);
        }

        progressForm.Format = text;
        progressForm.SetValue(0, max);

        return progressForm;
      }

      return new ProgressForm(text, max, "TalriTor", true);
    }

    /// <summary>
    /// Create Revit tab property
    /// </summary>
    /// <param name="a"></param>
    /// <param name="name"></param>

    private void CreateTab(UIControlledApplication a, string name)
    {
      try
      {
        // CreateRibbonTab throws if the tab already exists, for example when another plug-in made
        // it, so the error is ignored and panels are added to the existing tab.
        a.CreateRibbonTab(name);
      }
      catch {}
    }

    /// <summary>
    /// Run Updater
    /// </summary>
    private void RunUpdater()
    {
      // Set elsewhere when an update has been downloaded; null means no update is installed on
      // exit.
      if (UpdateZipFile != null)
      {
        PluginManager pluginmanager = new PluginManager();
        pluginmanager.UpdatePlugin(UpdateZipFile);
      }
    }

    /// <summary>
    /// Load current Plugin object
    /// </summary>
    protected void LoadCurrentPlugin()
    {
      // Loaded only once per process; later startups keep the cached plugin.
      if (currentPlugin == null)
      {
        PluginManager pluginManager = new PluginManager();
        App.currentPlugin = pluginManager.GetPlugin(Settings.Instance.PluginDir);
      }
    }
    
    /// <summary>
    /// Set language and brand variables
    /// </summary>
    private void SetLanguageBrand()
    {
      MelroBex.Config cfg = new Config();
      lang = cfg.GetProperty("lang");
      brand = cfg.GetProperty("brand");

      // An empty language setting falls back to "cs".
      if (lang == "") { lang = "cs"; }
    }

    /// <summary>
    /// Get full culture name for a language code
    /// </summary>
    /// <param name="lang"></param>
    /// <returns></returns>
    public static string GetCultureName(string lang) 
    {
      LocalizationManager.LanguageInfo li = LocalizationManager.GetLang(lang);
      // The localization table wins only when its short code matches exactly; otherwise the fixed
      // table below is used, and unknown codes give en-GB.
      if ((li != null) && (li.iShortCode == lang)) { return li.iFullCode; }

      switch (lang) 
      {
        case "cs": return "cs-CZ";
        case "en": return "en-GB";
        case "de": return "de-DE";
        case "sl": return "sl-SI";
        case "hr": return "hr-HR";
        case "fr": return "fr-FR";
        case "es": return "es-ES";
        case "pl": return "pl-PL";
        default: return "en-GB";
      }      
    }

    /// <summary>
    /// Set markers for additional textures paths into Revit.ini
    /// </summary>
    private void SetTexturesPath(string texturePath, string revitVersion)
    {
      string pattern = "AdditionalRenderAppearancePaths=";

      string revitIniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\Autodesk\\Revit\\" + revitVersion + "\\Revit.ini";

      // Revit writes Revit.ini on its first start; until then the path is left for the next start.
      if (!File.Exists(revitIniPath)) { return; }

      string fileText = File.ReadAllText(revitIniPath);
      // Leaves the file untouched if the texture path already appears anywhere in it, which keeps
      // repeated startups from adding it again.
      if (fileText.Contains(texturePath)) { return; }

      if (fileText.Contains(pattern))
      {
        // Group 1 holds the existing value after the key, up to the end of the line; the new path
        // goes first with '|' between, e.g. "D:\\Old" becomes "C:\\Tex|D:\\Old".
        Match oldMatch = System.Text.RegularExpressions.Regex.Match(fileText, "\\[Directories\\]*[^\\[\\]]+" + pattern + "(.[^=\\n]+)");
        if (oldMatch.Success)
        {
          // Only the matched value gets the new path, not the same text elsewhere in the file.
          fileText = fileText.Insert(oldMatch.Groups[1].Index, texturePath + '|');
          
        }
        else
        {
          // The key is present but has no value that can be matched, so the path is appended
          // straight after the '='.
          fileText = fileText.Replace(pattern, pattern + texturePath);
        }
      }
      else
      {
        // Finds the directories section up to a line end and adds a new key line after it; without
        // such a section, a new one is added at the end.
        Match oldMatch = System.Text.RegularExpressions.Regex.Match(fileText, "\\[Directories\\]*[^\\[\\]]+\\n");
        string oldDirSection = oldMatch.Groups[0].Value;
        
        if (oldMatch.Success) { fileText = fileText.Replace(oldDirSection, oldDirSection + pattern + texturePath + "\n"); }
        else { fileText += "\n[Directories]\n" + pattern + texturePath + "\n"; }
      }

      // Written back as UTF-16, the encoding in which the file is expected to be read by Revit.
      File.WriteAllText(revitIniPath, fileText, System.Text.Encoding.Unicode);


    }

    /// <summary>
    /// Reload localizations and update all buttons and ribbon panels
    /// </summary>
    internal void ReloadLocalization()
    {
      // Reload translations
      SetLanguageBrand();
      MelroBex.LocalizationManager.ReloadLocalizations(false);

      // Update applications
      this.appManager.UpdateLocalizations();
      // The catalogue buttons are retitled along with the tool apps after the translations reload.
      this.catalogueManager.UpdateLocalizations();

      // Update ribbons
      if (cataloguePanel != null) { cataloguePanel.Title = LocalizedStrings.PanelCatalogues; }
      // The project and family tool panels are never created at startup, so these null checks skip
      // them.
      if (projectToolPanel != null) { projectToolPanel.Title = LocalizedStrings.PanelProjectTools; }
      if (familyToolPanel != null) { familyToolPanel.Title = LocalizedStrings.PanelFamilyTools; }
      if (settingPanel != null) { settingPanel.Title = LocalizedStrings.PanelSettings; }
    }

  }



}
