// Stand-in for Revit the program: does Revit's part for the add-ins and no more. It reads the .addin
// manifests it is given, makes sure Revit's own Revit.ini exists, calls OnStartup/OnShutdown, opens a project
// file, shows the ribbon and the active model's elements, runs pressed buttons' commands and raised external
// events on the window's thread.
//
//   RevitHost.exe [--press <button>]... [--save <file>] <manifest.addin>... [<project file>]
//
// --press presses a ribbon button (its text or name) once the window is up; --save saves the active model to
// the file after the presses and the events they raised, then closes the window.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>An external application named by a manifest.</summary>
    class AddIn
    {
        public string Name;
        public IExternalApplication Application;
        public UIControlledApplication Controlled;
    }

    static class Program
    {
        [STAThread]
        static int Main(string[] args)
        {
            var manifests = new List<string>();
            var presses = new List<string>();
            string project = null, saveTo = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--press" && i + 1 < args.Length) presses.Add(args[++i]);
                else if (args[i] == "--save" && i + 1 < args.Length) saveTo = args[++i];
                else if (args[i].EndsWith(".addin", StringComparison.OrdinalIgnoreCase)) manifests.Add(args[i]);
                else project = args[i];
            }

            System.Windows.Forms.Application.EnableVisualStyles();
            var session = new Autodesk.Revit.ApplicationServices.Application();
            var ui = new UIApplication(session);
            ExternalEvent.Application = ui;
            EnsureRevitIni(session);

            var window = new MainWindow(session, ui);
            foreach (string manifest in manifests)
            {
                window.AddIns.AddRange(LoadManifest(manifest, session));
            }
            foreach (AddIn addIn in window.AddIns)
            {
                Result result = addIn.Application.OnStartup(addIn.Controlled);
                Console.WriteLine("{0}: OnStartup {1}", addIn.Name, result);
            }
            window.Script(project, presses, saveTo);
            System.Windows.Forms.Application.Run(window);
            return 0;
        }

        /// <summary>Revit keeps its settings in Revit.ini in the user's AppData Revit folder.</summary>
        static void EnsureRevitIni(Autodesk.Revit.ApplicationServices.Application session)
        {
            string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", session.VersionName);
            string ini = Path.Combine(dir, "Revit.ini");
            if (!File.Exists(ini))
            {
                Directory.CreateDirectory(dir);
                File.WriteAllText(ini, "[Directories]\r\nProjectPath=" + Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) + "\r\n", System.Text.Encoding.Unicode);
            }
        }

        /// <summary>Reads the external applications of a manifest; assembly paths are relative to the manifest.</summary>
        static IEnumerable<AddIn> LoadManifest(string manifest, Autodesk.Revit.ApplicationServices.Application session)
        {
            string baseDir = Path.GetDirectoryName(Path.GetFullPath(manifest));
            foreach (XElement node in XDocument.Load(manifest).Root.Elements("AddIn"))
            {
                if ((string)node.Attribute("Type") != "Application")
                {
                    continue;
                }
                string assemblyPath = ((string)node.Element("Assembly")).Replace('\\', Path.DirectorySeparatorChar);
                Assembly assembly = Assembly.LoadFrom(Path.Combine(baseDir, assemblyPath));
                string id = (string)node.Element("AddInId") ?? (string)node.Element("ClientId") ?? Guid.Empty.ToString();
                yield return new AddIn
                {
                    Name = (string)node.Element("Name") ?? assemblyPath,
                    Application = (IExternalApplication)Activator.CreateInstance(assembly.GetType((string)node.Element("FullClassName"), true)),
                    Controlled = new UIControlledApplication(session, new AddInId(new Guid(id))),
                };
            }
        }
    }
}
