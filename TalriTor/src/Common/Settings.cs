/*
 * A singleton that holds fixed names, schema Guids and paths. The paths cover install-relative
 * resource files, per-user folders under roaming AppData\TalriTor, and the Autodesk plugin
 * folders. Getters for required resource files throw FileNotFoundException with a localized
 * message when the file is missing. Getters for per-user folders create the folder whenever it is
 * absent. Directory paths end in a backslash so callers can append file names directly. A few
 * values depend on App.lang, namely the real layer tag name and the catalogue shared-parameter
 * file.
 */
using System;
using System.IO;
using System.Reflection;

namespace TalriTor.Common
{
    public class Settings
    {
        private static Settings instance = new Settings();
        private string currentAssembly;
        public static Settings Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Settings();
                }
                return instance;
            }
        }
        /// <summary>
        /// Version names the versioned resource subfolder, giving for example …\Resources\2020\.
        /// </summary>
        public string Version => "2020";
        private Settings()
        {
        }

        public string CurrentAssembly
        {
            get
            {
                if (currentAssembly == null)
                {
                    // The location of this assembly is read once and then cached.
                    currentAssembly = Assembly.GetExecutingAssembly().Location;
                }
                return currentAssembly;
            }
        }

        public string CurrentAssemblyDir
        {
            get
            {
                return Path.GetDirectoryName(CurrentAssembly) + @"\";
            }
        }
        public string ResourcesDir
        {
            get
            {
                // Resources sits beside the assembly folder. "C:\A\bin\" plus "..\Resources\"
                // resolves to "C:\A\Resources\", and GetFullPath removes the "..".
                return Path.GetFullPath(Path.Combine(CurrentAssemblyDir, @"..\Resources\"));
            }
        }

        public string ResourceVersionDir
        {
            get
            {
                return $"{ResourcesDir}{Version}\\";
            }
        }
        //*********************************************** PLUGINS DIR ******************************************************
        public string PluginDir { get { return "talritor.bundle"; } }

        public string PluginsAppDir
        {
            get
            {
                // These are the per-user and all-users Autodesk ApplicationPlugins folders.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\Autodesk\ApplicationPlugins\";
            }
        }
        public string PluginsProgramDir
        {
            get
            {
                return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\Autodesk\ApplicationPlugins\";
            }
        }
        //*********************************************** LAYER TAG ******************************************************
        public string LayerTagFamily
        {
            get
            {
                // The file is always looked up under LayerTagFamilyName, while
                // RealLayerTagFamilyName returns "BT_Layers_tag" for any lang other than "cs".
                string f = ResourceVersionDir + LayerTagFamilyName + ".rfa";
                if (!File.Exists(f))
                    throw new FileNotFoundException(LocalizedStrings.ErrLayerTagNotFound);
                return f;
            }
        }

        public string LayerTagFamilyName => "BT_Popisek_skladby";
        public string RealLayerTagFamilyName => App.lang == "cs" ? LayerTagFamilyName : "BT_Layers_tag";

        //*********************************************** SHARED PARAMETERS ******************************************************
        public string SharedParamTxt
        {
            get
            {
                // The shared parameter text file lives in the unversioned Resources folder, unlike
                // the templates.
                string f = ResourcesDir + "BT_shared_params.txt";
                if (!File.Exists(f))
                    throw new FileNotFoundException(LocalizedStrings.ErrTxtParamNotFound);
                return f;
            }
        }

        /// <summary>
        /// This group name is localized, and ParameterImporter uses it as the default group name.
        /// </summary>
        public string ParamGroupProperty => LocalizedStrings.ParamGroupProperties;

        //*********************************************** PATH UTILS ******************************************************

        public string RootResourcesDir
        {
            get
            {
                // RootResourcesDir itself is not created here. Each subfolder getter creates the
                // missing folders, because Directory.CreateDirectory also creates any absent
                // parent folders.
                return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\TalriTor\";
            }
        }
        public string TextureDir
        {
            get
            {
                string dir = RootResourcesDir + @"Textures\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }
        public string FilesDir
        {
            get
            {
                string dir = RootResourcesDir + @"Files\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }
        public string FamiliesDir
        {
            get
            {
                string dir = RootResourcesDir + @"Families\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }

        public string UpdaterApp
        {
            get
            {
                // The existence of the updater is not checked here.
                return CurrentAssemblyDir + "solveria-updater.exe";
            }
        }

        public string PdfDir
        {
            get
            {
                string dir = RootResourcesDir + @"Pdf\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }

        //*********************************************** TEMPLATES ******************************************************

        public string RvtSandwichName => "BT_project_template.rte";
        public string RvtSandwich
        {
            get
            {
                // The project template comes from the versioned resource folder and must exist, or
                // the getter throws.
                string f = ResourceVersionDir + RvtSandwichName;
                if (!File.Exists(f))
                    throw new FileNotFoundException(LocalizedStrings.ErrSandwichTempNotFound);
                return f;
            }
        }
        public string CatalogSharedParamsTxt
        {
            get
            {
                // One file per language: lang "en" gives SolveRia_Shared_Params_en.txt. It is
                // written from the embedded resource only when absent, so this getter never
                // refreshes an existing file.
                string f = RootResourcesDir + $"SolveRia_Shared_Params_{App.lang}.txt";
                if (!File.Exists(f))
                {
                    File.WriteAllText(f, Properties.Resources.SolveRia_Shared_Params);
                }
                return f;
            }
        }
        /// <summary>
        /// InfoGenerator finds its stored data through these fixed Guids. Data saved under a Guid
        /// cannot be reached once the Guid is changed.
        /// </summary>
        public Guid CatalogueSchemaGuid
        {
            get
            {
                return new Guid("{5D33BD98-66E3-4AB9-ADFE-6E61CF431798}");
            }
        }
        public Guid DoorSchemaGuid
        {
            get
            {
                return new Guid("{CA214CF7-58D9-4864-A346-3C2EA8BCAD42}");
            }
        }
        public Guid DoorParameterGuid
        {
            get
            {
                return new Guid("{231cdcf3-25b6-458c-b2d8-07549b40361a}");
            }
        }
        public Guid SettingsGuid
        {
            get
            {
                return new Guid("{34dda8f9-80d6-4c5e-8e20-df98d64e7802}");
            }
        }
        public string DetailTemplateName => "BT_detail_template.rft";
        public string DetailTemplate
        {
            get
            {
                string f = ResourceVersionDir + DetailTemplateName;
                if (!File.Exists(f))
                    throw new FileNotFoundException(LocalizedStrings.ErrDetailTempNotFound);
                return f;
            }
        }
        public string CookiesDir
        {
            get
            {
                // Creating this nested path also creates Cookies\ when it is missing.
                string dir = RootResourcesDir + @"Cookies\revit\";
                if (!Directory.Exists(dir))
                {
                    Directory.CreateDirectory(dir);
                }
                return dir;
            }
        }
        public string LoadFamilyTemplate
        {
            get
            {
                string f = ResourceVersionDir + "BT_LOAD.rft";
                if (!File.Exists(f))
                    throw new FileNotFoundException(LocalizedStrings.ErrSandwichTempNotFound);
                return f;
            }
        }
    }
}
