/*
 * Starts and stops the add-in the way Revit does, against an in-process Application and
 * UIControlledApplication, with the add-in class loaded by name. Each test clears the ribbon tabs
 * and resets RevitEvent's private static self field before and after the run, so each start
 * creates its own event. Both tests write Revit.ini under the user's AppData, and the collection
 * attribute keeps them from running in parallel with other tests in "Add-in windows".
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace Tests.TalriTor
{
    /// <summary>
    /// The add-in's start as Revit runs it: OnStartup on the stand-in, a project opened, then OnShutdown.
    /// </summary>
    [Collection("Add-in windows")]
    public class StartTests
    {
        /// <summary>
        /// With null the ini file is deleted, and File.Delete does not throw for a missing file.
        /// The other row writes an ini with a section but no [Directories]. Either way OnStartup
        /// must return Succeeded.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("[Graphics]\r\nAntialias=1\r\n")]
        public void Startup_goes_on_without_a_revit_ini_or_its_directories_section(string iniText)
        {
            var session = new Application();
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", session.VersionName, "Revit.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            if (iniText == null) File.Delete(ini); else File.WriteAllText(ini, iniText);
            Ribbon.Tabs.Clear();
            var controlled = new UIControlledApplication(session, new AddInId(Guid.NewGuid()));
            var app = (IExternalApplication)Activator.CreateInstance(Type.GetType("TalriTor.App, TalriTor", true));
            var revitEvent = typeof(global::TalriTor.Common.RevitEvent).GetField("self", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            // Clearing self makes this start build RevitEvent again. The finally block clears it
            // once more so later tests build their own.
            revitEvent.SetValue(null, null);
            try
            {
                Assert.Equal(Result.Succeeded, app.OnStartup(controlled));
                // The entry is expected only when an ini existed before the start: with a null row
                // the file must stay missing or lack the entry. The match uses a bare \n after the
                // section header, not \r\n.
                Assert.Equal(iniText != null, File.Exists(ini) && File.ReadAllText(ini).Contains("[Directories]\nAdditionalRenderAppearancePaths="));
            }
            finally
            {
                app.OnShutdown(controlled);
                revitEvent.SetValue(null, null);
            }
        }

        [Fact]
        public void StartupBuildsTheRibbonStartsTheServerRegistersUpdatersAndShutdownUndoesThem()
        {
            var session = new Application();
            // Revit keeps its Revit.ini in the user's AppData; the add-in adds its texture folder to it.
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", session.VersionName, "Revit.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            // An existing [Directories] section is written so the add-in has a section to add its
            // texture entry to.
            File.WriteAllText(ini, "[Directories]\r\nProjectPath=/tmp\r\n");
            Ribbon.Tabs.Clear();
            var addInId = new AddInId(Guid.NewGuid());
            var controlled = new UIControlledApplication(session, addInId);
            var app = (IExternalApplication)Activator.CreateInstance(Type.GetType("TalriTor.App, TalriTor", true));
            // RevitEvent is made once a Revit session; this start is a session of its own.
            var revitEvent = typeof(global::TalriTor.Common.RevitEvent).GetField("self", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            revitEvent.SetValue(null, null);

            // OnStartup sits outside the try block, so a failed start skips OnShutdown.
            Assert.Equal(Result.Succeeded, app.OnStartup(controlled));
            try
            {
                var panels = Ribbon.Tabs["Contoso Panels"];
                // The tab must have four panels: ten buttons in the first, three in the third and
                // one in the fourth.
                Assert.Equal(4, panels.Count);
                string[] catalogues = panels[0].GetItems().Select(i => i.Name).ToArray();
                Assert.Equal(10, catalogues.Length);
                Assert.Contains("btnWindLoad", catalogues);
                Assert.Equal(3, panels[2].GetItems().Count);
                Assert.Single(panels[3].GetItems());
                Assert.Contains("AdditionalRenderAppearancePaths=", File.ReadAllText(ini));

                // The add-in's server listens on loopback port 24001. GetResponse throws a
                // WebException on an error status, so reaching the assert already means the server
                // answered.
                var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:24001/status");
                using (var response = (HttpWebResponse)request.GetResponse())
                    Assert.Equal(HttpStatusCode.OK, response.StatusCode);

                string project = Path.Combine(Path.GetTempPath(), "start-" + Guid.NewGuid().ToString("N") + ".rvt");
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\stubs\RevitAPI\Examples\etics-building.rvt"), project);
                session.OpenDocumentFile(project);
                foreach (string guid in new[] { "80DE2B19-7581-4297-91B8-12392765A8CA", "B4E873DD-EBD1-48B5-BB8E-FBF342F10051", "D52DC887-13D4-4F7C-B992-E7A44A22372F" })
                    Assert.True(UpdaterRegistry.IsUpdaterRegistered(new UpdaterId(addInId, new Guid(guid))), guid);
            }
            finally
            {
                Assert.Equal(Result.Succeeded, app.OnShutdown(controlled));
                revitEvent.SetValue(null, null);
            }
            // After a successful shutdown the first updater id is no longer registered under this
            // add-in id.
            Assert.False(UpdaterRegistry.IsUpdaterRegistered(new UpdaterId(addInId, new Guid("80DE2B19-7581-4297-91B8-12392765A8CA"))));
        }
    }
}
