using System.Diagnostics;
using System.IO;
using System.Xml.Linq;
using TalriTor.Common;

namespace TalriTor.PluginUpdater
{
    /// <summary>
    /// Reads the installed bundle's PackageContents.xml, and starts the updater with a downloaded
    /// update.
    /// </summary>
    public class PluginManager
    {
        /// <summary>
        /// The bundle folder is looked up in the user's plugin folder, then in the machine-wide
        /// one. Without a PackageContents.xml the plugin is returned empty.
        /// </summary>
        public Plugin GetPlugin(string bundleDir)
        {
            foreach (string pluginsDir in new[] { Settings.Instance.PluginsAppDir, Settings.Instance.PluginsProgramDir })
            {
                string xmlFile = pluginsDir + bundleDir + @"\PackageContents.xml";
                if (File.Exists(xmlFile))
                {
                    XElement package = XDocument.Load(xmlFile).Root;
                    XElement company = package.Element("CompanyDetails");
                    return new Plugin
                    {
                        Author = (string)package.Attribute("Author") ?? (string)company?.Attribute("Name"),
                        AutodeskProduct = (string)package.Attribute("AutodeskProduct"),
                        Name = (string)package.Attribute("Name"),
                        AppVersion = (string)package.Attribute("AppVersion"),
                        ProductCode = (string)package.Attribute("ProductCode"),
                        UpgradeCode = (string)package.Attribute("UpgradeCode"),
                        XmlFile = xmlFile
                    };
                }
            }
            return new Plugin();
        }

        /// <summary>
        /// Starts the updater, which waits for this Revit process to end and then unpacks the zip
        /// into the bundle folder.
        /// </summary>
        public void UpdatePlugin(string zipFile)
        {
            string bundleDir = App.currentPlugin != null && App.currentPlugin.XmlFile != null
                ? App.currentPlugin.XmlFile.Substring(0, App.currentPlugin.XmlFile.Length - @"\PackageContents.xml".Length)
                : Settings.Instance.PluginsAppDir + Settings.Instance.PluginDir;
            string processName = Process.GetCurrentProcess().ProcessName;
            // Paths in the platform's separators: under Mono the updater started by a path with
            // backslashes does not find its config (and its native library map).
            string Native(string path) => path.Replace('\\', Path.DirectorySeparatorChar);
            // Started in its own folder, where it reads the language from the add-in's config.ini.
            string updater = Native(Settings.Instance.UpdaterApp);
            Process.Start(new ProcessStartInfo(updater, $"\"{Native(zipFile)}\" \"{processName}\" {App.lang} \"{Native(bundleDir)}\"")
            {
                WorkingDirectory = Path.GetDirectoryName(updater)
            });
        }
    }
}
