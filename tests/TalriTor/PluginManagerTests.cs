/*
 * Writes a PackageContents.xml into a new bundle folder under the plugins folder and reads it back
 * through PluginManager.GetPlugin. The test checks the name, version, product, author, product
 * code and file path, and checks that a bundle with no such folder gives a Plugin whose Name is
 * null. The bundle folder is deleted in a finally block.
 */
using System;
using System.IO;
using TalriTor.Common;
using TalriTor.PluginUpdater;
using Xunit;

namespace Tests.TalriTor
{
    /// <summary>
    /// The installed bundle read at start-up (App.currentPlugin, reported by the status handler).
    /// </summary>
    public class PluginManagerTests
    {
        [Fact]
        public void GetPlugin_reads_the_bundles_PackageContents()
        {
            // The GUID in the bundle name keeps the folder apart from bundles that are really
            // installed in the shared plugins folder.
            string bundle = "test-" + Guid.NewGuid().ToString("N") + ".bundle";
            string bundleDir = Settings.Instance.PluginsAppDir + bundle;
            Directory.CreateDirectory(bundleDir);
            try
            {
                // The path uses a backslash, so the bundle folder and the XmlFile path asserted
                // below follow Windows path form.
                File.WriteAllText(bundleDir + @"\PackageContents.xml", @"<?xml version=""1.0"" encoding=""utf-8""?>
<ApplicationPackage SchemaVersion=""1.0"" AutodeskProduct=""Revit"" ProductType=""Application"" Name=""TalriTor"" AppVersion=""2.1.0""
    ProductCode=""{2A6C1B7E-6F4D-4C0B-9E1A-3D5F7B9C1E20}"" UpgradeCode=""{8E4D2C1B-0A9F-4E7D-8C6B-5A4F3E2D1C0B}"">
  <CompanyDetails Name=""Contoso"" Url=""https://example.com"" />
  <Components><RuntimeRequirements OS=""Win64"" Platform=""Revit"" SeriesMin=""R2020"" SeriesMax=""R2020"" /></Components>
</ApplicationPackage>");

                Plugin plugin = new PluginManager().GetPlugin(bundle);

                Assert.Equal("TalriTor", plugin.Name);
                Assert.Equal("2.1.0", plugin.AppVersion);
                Assert.Equal("Revit", plugin.AutodeskProduct);
                Assert.Equal("Contoso", plugin.Author);
                Assert.Equal("{2A6C1B7E-6F4D-4C0B-9E1A-3D5F7B9C1E20}", plugin.ProductCode);
                Assert.Equal(bundleDir + @"\PackageContents.xml", plugin.XmlFile);
                // A missing bundle is expected to give a Plugin object with a null Name, not a
                // null Plugin.
                Assert.Null(new PluginManager().GetPlugin("missing-" + bundle).Name);
            }
            finally
            {
                Directory.Delete(bundleDir, true);
            }
        }
    }
}
