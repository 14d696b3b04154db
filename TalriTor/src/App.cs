/*
 * Entry point of the Revit add-in. On startup it builds the add-on wrapper, reads language and
 * brand, and records the Revit version values that other classes read from static fields. It then
 * creates the ribbon tab and panels and subscribes to document and view events. Those events tell
 * the add-on when a project becomes active or closes, and when project information or site
 * location changes outside the add-on's own settings saves. On shutdown the catalogue window, the
 * registrations and the event queue are released, and any update package the add-on received goes
 * to the updater.
 */
using System;
using System.Reflection;
using Autodesk.Revit.UI;
using TalriTor.Common;
using System.Windows.Forms;
using System.IO;
using MelroBex;
using TalriTor.Addon;
using TalriTor.Catalogues;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI.Events;
using Autodesk.Revit.DB;
using System.Text.RegularExpressions;
using System.Text;
using System.Globalization;
using System.Threading;

namespace TalriTor
{
    class App : IExternalApplication
    {
        /// <summary>
        /// Every panel is created under this tab; CreateTab ignores any error from creating it, so
        /// the panels are still added when the tab is already there.
        /// </summary>
        const string BT_TAB = "Contoso Panels";

        /// <summary>
        /// Set first thing in OnStartup; AddonStatusHandler reaches the running instance through
        /// it.
        /// </summary>
        public static App mainApp;
        /// <summary>
        /// Short language code from config.ini, "cs" when the setting is empty; GetCultureName
        /// turns it into a culture name, and AddonStatusHandler sends it in upper case.
        /// </summary>
        public static string lang;
        public static string brand;
        /// <summary>
        /// These three are copied from the Revit application in OnStartup before the add-on starts,
        /// and AddonStatusHandler reports them.
        /// </summary>
        public static string revitVersion;
        public static string revitBuild;
        public static string revitRelease;
        /// <summary>
        /// Filled once by LoadCurrentPlugin from the plug-in folder; its name, product and version
        /// are reported in the add-on information.
        /// </summary>
        public static PluginUpdater.Plugin currentPlugin;

        RevitAddon addon;
        private AppManager appManager;
        private CatalogueManager catalogueManager;
        private RibbonPanel cataloguePanel;
        private RibbonPanel projectToolPanel;
        private RibbonPanel familyToolPanel;
        private RibbonPanel settingPanel;

        /// <summary>
        /// Hash code of the project document last reported to the add-on as opened, 0 when none.
        /// Open and view events compare with it, so ProjectOpened is called once for each change to
        /// a different project, and DocumentClosing reports only the closing of that document.
        /// </summary>
        private int activeProjectHash = 0;

        /// <summary>
        /// Changes only the calling thread; e.g. lang "de" with no LocalizationManager entry sets
        /// de-DE for both formatting and resource lookup.
        /// </summary>
        internal static void SetCurrentThreadCulture()
        {
            string culture = App.GetCultureName(App.lang);
            CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(culture);
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        /// <summary>
        /// Path of the .zip copied by RevitAddon when a package holds one; it stays null otherwise,
        /// and RunUpdater acts on it at shutdown.
        /// </summary>
        public static string UpdateZipFile { get; set; }

        private static NativeWindow mainWindow;

        /// <summary>
        /// The NativeWindow that wraps the Revit main window handle, made on first use and kept.
        /// </summary>
        public static IWin32Window MainWindow
        {
            get
            {
                if (mainWindow == null)
                {
                    mainWindow = new NativeWindow();
                    // Wrapping the process main window handle lets it be passed wherever an
                    // IWin32Window is expected.
                    mainWindow.AssignHandle(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle);
                }
                return mainWindow;
            }
        }

        #region IExternalApplication
        /// <summary>
        /// Order matters here. RevitEvent is initialised before anything can raise events.
        /// SetLanguageBrand runs before addon.Init, which receives App.brand. The version fields
        /// and currentPlugin are filled before Init starts the add-on whose status handler reports
        /// them.
        /// </summary>
        public Result OnStartup(UIControlledApplication a)
        {
            mainApp = this;
            RevitEvent.Initialize();

            string configFile = Settings.Instance.CurrentAssemblyDir + "config.ini";
            this.addon = new RevitAddon(configFile);
            SetLanguageBrand();

            revitVersion = a.ControlledApplication.VersionNumber;
            revitBuild = a.ControlledApplication.VersionBuild;
            revitRelease = a.ControlledApplication.VersionName;

            LoadCurrentPlugin();

            this.addon.Init(App.brand);

            CreateTab(a, BT_TAB);


            cataloguePanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelCatalogues);

            this.catalogueManager = new CatalogueManager();
            this.catalogueManager.CreateCommands(cataloguePanel);

            settingPanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelSettings);

            this.appManager = new AppManager();
            this.appManager.RegisterAll(a);
            this.appManager.SetSetting(settingPanel);

            projectToolPanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelProjectTools);
            this.appManager.SetProjectButtons(projectToolPanel);
            familyToolPanel = a.CreateRibbonPanel(BT_TAB, LocalizedStrings.PanelFamilyTools);
            this.appManager.SetFamilyButtons(familyToolPanel);

            // A missing or failing library only shows a message box, and startup still succeeds.
            LoadWindLoadLibrary();
            // This adds the texture folder to Revit.ini, once Revit has written that file.
            SetTexturesPath(Settings.Instance.TextureDir, a.ControlledApplication.VersionName);
            try
            {
                // A failure to subscribe is ignored: the ribbon stays, but the add-on then gets no
                // notice of opened, closed or changed projects.
                a.ControlledApplication.DocumentClosing += new EventHandler<DocumentClosingEventArgs>(ControlledApplication_DocumentClosing);
                a.ControlledApplication.DocumentOpened += new EventHandler<DocumentOpenedEventArgs>(ControlledApplication_DocumentOpened);
                a.ControlledApplication.DocumentChanged += new EventHandler<DocumentChangedEventArgs>(ControlledApplication_DocumentChanged);

                a.ViewActivated += new EventHandler<ViewActivatedEventArgs>(UIControlledApplication_ViewActivated);
            }
            catch { }
            return Result.Succeeded;
        }

        private void LoadWindLoadLibrary()
        {
            try {
                // The file name ends with the Revit version number, e.g. "-2021.dll" for version
                // 2021, and is looked up in the add-in's own folder.
                string windLoadLibrary = String.Format("{0}solveria-revit-anchor-{1}.dll", Settings.Instance.CurrentAssemblyDir, revitVersion);
                if (!File.Exists(windLoadLibrary))
                {
                    MessageBox.Show("Cannot load wind load library!");
                    return;
                }
                Assembly.LoadFrom(windLoadLibrary);
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }
        }

        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // Family documents never become the tracked project.
            if (e.Document != null && !e.Document.IsFamilyDocument)
            {
                if (this.addon != null)
                {
                    // Opening or reactivating the same document does not call ProjectOpened again.
                    if (activeProjectHash != e.Document.GetHashCode())
                    {
                        activeProjectHash = e.Document.GetHashCode();
                        this.addon.ProjectOpened();
                    }
                }
            }
        }

        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            Autodesk.Revit.ApplicationServices.Application app = sender as Autodesk.Revit.ApplicationServices.Application;
            // The catalogue window is closed only when the application has no documents left: the
            // closing document still counts here.
            if (app != null && app.Documents.Size <= 1)
            {
                DisposeCatalogue();
            }

            if (this.addon != null)
            {
                // Closing any other document leaves the add-on's project state alone. Closing the
                // tracked one resets the hash, so the next open or view activation reports a
                // project again.
                if (e.Document.GetHashCode() == activeProjectHash)
                {
                    activeProjectHash = 0;
                    this.addon.ProjectClosed();
                }
            }
        }

        private void ControlledApplication_DocumentChanged(object sender, DocumentChangedEventArgs e)
        {
            // Transactions named by the add-on's own settings saves are skipped, so writing
            // settings is not reported back to the add-on as a change.
            if (e.GetTransactionNames().Contains(InfoGenerator.SettingsSaveTransactionName) ||
                e.GetTransactionNames().Contains(ProjectSettingsCS.SavingSettingsTransactionName))
            {
                return;
            }

            if (this.addon != null)
            {
                var modified = e.GetModifiedElementIds();
                var doc = e.GetDocument();
                // Family documents have no project information.
                if (!doc.IsFamilyDocument && (modified.Contains(doc.ProjectInformation.Id) || modified.Contains(doc.SiteLocation.Id)))
                {
                    // Only edits to project information or site location count; other element
                    // changes are ignored.
                    this.addon.ProjectSettingsChanged(false);
                }
            }
        }

        private void UIControlledApplication_ViewActivated(Object sender, ViewActivatedEventArgs e)
        {
            // Activating a project view, or a view with no document, closes the catalogue window;
            // switching into a family document keeps it open.
            if (e.Document == null || (e.Document != null && !e.Document.IsFamilyDocument))
            {
                DisposeCatalogue();
            }

            if (this.addon != null && e.Document != null)
            {
                if (!e.Document.IsFamilyDocument)
                {
                    // Switching views to another open project is reported the same way as opening
                    // it.
                    if (e.Document.GetHashCode() != activeProjectHash)
                    {
                        activeProjectHash = e.Document.GetHashCode();
                        this.addon.ProjectOpened();
                    }
                }
            }
        }

        /// <summary>
        /// The catalogue window closes first, then registrations are removed and the event queue is
        /// stopped. RunUpdater runs last, after the add-on has been disposed.
        /// </summary>
        public Result OnShutdown(UIControlledApplication a)
        {
            DisposeCatalogue();
            this.appManager.UnRegisterAll(a);
            RevitEvent.Self.Shutdown();
            this.addon.Dispose();
            
            RunUpdater();
            return Result.Succeeded;
        }
        #endregion

        public void DisposeCatalogue()
        {
            if (this.addon != null)
            {
                this.addon.CloseCefWindow();
            }
    
        }

        public void OpenCatalogue(MelroBex.Addon.AddonCommand catalogue)
        {
            if (this.addon != null)
            {
                this.addon.OpenCatalogue(catalogue);
            }
        }

        public void ShowCatalogue()
        {
            if (this.addon != null)
            {
                // ShowCefWindow is called from inside a queued Revit event, not directly in this
                // call.
                RevitEvent.Raise((Autodesk.Revit.UI.UIApplication application) =>
                {
                    this.addon.ShowCefWindow();
                });
                
            }
        }

        /// <summary>
        /// Reuses the add-on's own progress form when it is still open, resetting it to the given
        /// text and to 0 of max; otherwise a new ProgressForm is created. Callers get either kind.
        /// </summary>
        public ProgressForm GetProgress(string text, int max)
        {
            if (this.addon != null)
            {
                var form = this.addon.GetProgressForm();
                if (form != null)
                {
                    form.Format = text;
                    form.SetValue(0, max);
                    return form;
                }
            }
            return new ProgressForm(text, max, "TalriTor", true);
        }

        #region Private_methods
        private void CreateTab(UIControlledApplication a, string name)
        {

            try
            {
               a.CreateRibbonTab(name);
            }
            catch
            {
                    
            }
            
        }

        /// <summary>
        /// Runs only when a package holding a zip arrived during this session.
        /// </summary>
        private void RunUpdater()
        {
            if (UpdateZipFile != null)
            {
                var pm = new PluginUpdater.PluginManager();
                pm.UpdatePlugin(UpdateZipFile);
            }
        }

        protected void LoadCurrentPlugin()
        {
            // Loaded once per process; later calls keep the first plugin.
            if (App.currentPlugin == null)
            {
                PluginUpdater.PluginManager pm = new PluginUpdater.PluginManager();
                App.currentPlugin = pm.GetPlugin(Settings.Instance.PluginDir);
            }
        }

        private void SetLanguageBrand()
        {
            Config config = new Config();
            App.lang = config.GetProperty("lang");
            App.brand = config.GetProperty("brand");
            //if language is empty revert to default
            if (App.lang == "")
            {
                App.lang = "cs";
            }
        }

        public static string GetCultureName(string lang)
        {
            // The LocalizationManager entry is used only when its short code equals lang exactly.
            // Otherwise the switch gives a fixed culture, e.g. "pl" becomes pl-PL, and any other
            // code, null included, falls back to en-GB.
            var li = LocalizationManager.GetLang(lang);
            if (li != null && li.iShortCode == lang)
            {
                return li.iFullCode;
            }
            switch (lang)
            {
                case "cs":
                    return "cs-CZ";
                case "en":
                    return "en-GB";
                case "de":
                    return "de-DE";
                case "sl":
                    return "sl-SI";
                case "hr":
                    return "hr-HR";
                case "fr":
                    return "fr-FR";
                case "es":
                    return "es-ES";
                case "pl":
                    return "pl-PL";
                default:
                    return "en-GB";
            }
        }

        private void SetTexturesPath(string texturePath, string revitVersion)
        {
            // The Revit.ini key that holds extra render appearance folders, separated by '|'.
            string pattern = "AdditionalRenderAppearancePaths=";

            // The folder under roaming application data is named after the Revit VersionName
            // passed in.
            string sIniPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Autodesk\Revit\" + revitVersion + @"\Revit.ini";
            if (!File.Exists(sIniPath))
            {
                // Revit has not written its Revit.ini yet (its first start); the next start adds the path.
                return;
            }
            string sIniContent = File.ReadAllText(sIniPath);

            // This is a plain substring test, so the path found anywhere in the file counts as
            // already added.
            if (sIniContent.Contains(texturePath))
            {
                //no need to add path again;
                return;
            }
            else if (sIniContent.Contains(pattern))
            {
                // Group 1 is the key's current value up to the line end or the next '='. The path
                // and a '|' are inserted at its start, so "Key=C:\a" becomes
                // "Key=<texturePath>|C:\a".
                Match mDirPath = Regex.Match(sIniContent, "\\[Directories\\]*[^\\[\\]]+" + pattern + "(.[^=\\n]+)");
                if (mDirPath.Success)
                {
                    sIniContent = sIniContent.Insert(mDirPath.Groups[1].Index, texturePath + '|');
                }
                else
                {
                    // With no value to prepend to, e.g. "Key=" at a line end, the path follows the
                    // key directly with no '|', at every place the key text occurs.
                    sIniContent = sIniContent.Replace(pattern, pattern + texturePath);
                }
            }
            else
            {
                // The match starts at "[Directories" and runs to the last line break before the
                // next '[' or ']', e.g. "[Directories]\nA=1\n" in "[Directories]\nA=1\n[Other]",
                // which gives "[Directories]\nA=1\nKey=<texturePath>\n[Other]".
                Match mDirSection = Regex.Match(sIniContent, "\\[Directories\\]*[^\\[\\]]+\\n");
                string oldDirSection = mDirSection.Groups[0].Value;
                // There is no render appearance key yet, so a new key line is added at the end of
                // the first section matched, or in a new Directories section when there is none.
                if (mDirSection.Success)
                {
                    sIniContent = sIniContent.Replace(oldDirSection, oldDirSection + (pattern + texturePath + '\n'));
                }
                else
                {
                    sIniContent += "\n[Directories]\n" + pattern + texturePath + '\n';
                }
            }
            // The whole file is written back as UTF-16 with a byte-order mark.
            File.WriteAllText(sIniPath, sIniContent, Encoding.Unicode);
        }
        #endregion
        /// <summary>
        /// Reached through AddonStatusHandler. The language is read again from config.ini and the
        /// strings are reloaded, then each manager and each panel that exists takes the new text.
        /// </summary>
        internal void ReloadLocalization()
        {
            SetLanguageBrand();

            LocalizationManager.ReloadLocalizations(false);

            appManager.UpdateLocalizations();
            catalogueManager.UpdateLocalizations();

            //panels
            if (cataloguePanel != null)
            {
                cataloguePanel.Title = LocalizedStrings.PanelCatalogues;
            }
            if (projectToolPanel != null)
            {
                projectToolPanel.Title = LocalizedStrings.PanelProjectTools;
            }
            if (familyToolPanel != null)
            {
                familyToolPanel.Title = LocalizedStrings.PanelFamilyTools;
            }
            if (settingPanel != null)
            {
                settingPanel.Title = LocalizedStrings.PanelSettings;
            }
        }
    }
}
