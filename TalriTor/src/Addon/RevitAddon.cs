using Autodesk.Revit.UI;
using MelroBex;
using MelroBex.Handlers;
using TalriTor.Catalogues.Forms;
using TalriTor.Common;
using TalriTor.Common.Objects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace TalriTor.Addon
{
    class RevitAddon : MelroBex.Addon
    {
        private AttributeHandler attributeHandler;
        public AttributeHandler AttributeHandler
        {
            get
            {
                if (this.attributeHandler == null)
                {
                    this.attributeHandler = new AttributeHandler();
                }
                return this.attributeHandler;
            }
        }
        private string RvtDir { get; set; }
        private string RfaDir { get; set; }
        private string TextureDir { get; set; }
        private int credentialsAttemptFromSettings = 0;
        protected ElementImportHandler elementHandler;
        private AddonCommand catalogue;

        public RevitAddon(string configFile) : base(false, false, 10, new BTVersion { major = 2, minor = 1, build = 0 }, configFile)
        {
            this.RvtDir = Settings.Instance.FilesDir;
            this.RfaDir = Settings.Instance.FamiliesDir;
            this.TextureDir = Settings.Instance.TextureDir;
        }

        public void OpenCatalogue(AddonCommand catalogue)
        {
            this.catalogue = catalogue;
            ExecuteAddonCommand(catalogue);
        }

        public void Init(string brand)
        {
            this.InitAddon(System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle, "revit", brand, true);
            this.InitServer(24001, 100);

            this.elementHandler = new ElementImportHandler();
        }

        protected override StatusHandler InitStatusHandler()
        {
            return new AddonStatusHandler();
        }

        protected override ProjectSettings CreateProjectSettings()
        {
            return ProjectSettingsCS.Instance;
        }

        protected override RequestsHandler InitRequestsHandler()
        {
            return new RequestHandler(this, this.AttributeHandler);
        }

        protected override IAttributeHandler InitAttributeHandler()
        {
            return this.AttributeHandler;
        }

        /// <summary>
        /// Copies every file of an extracted package into one of three folders chosen by name:
        /// project, drawing and ortho image files go to RvtDir, .txt and .rfa files to RfaDir, and
        /// anything else is treated as a texture.
        /// </summary>
        private IEnumerable<string> GetExtractedFiles(string aPath)
        {
            var files = Directory.GetFiles(aPath);
            var extracted = new List<string>();

            foreach (string file in files)
            {
                var finfo = new FileInfo(file);
                string newPath;
                // Plain .png and .jpg files fall through to TextureDir; only images whose names
                // start with "ortho_" count as drawings and go to RvtDir.
                if (finfo.Name.EndsWith(".rvt") || finfo.Name.EndsWith(".xml") || finfo.Name.EndsWith(".svg") || finfo.Name.EndsWith(".dwg") ||
                    (finfo.Name.StartsWith("ortho_") && (finfo.Name.EndsWith(".png") || finfo.Name.EndsWith(".jpg"))))
                {
                    // The directory and file name are concatenated with no separator, so RvtDir,
                    // RfaDir and TextureDir must already end with a path separator.
                    newPath = RvtDir + finfo.Name;
                }
                else if (finfo.Name.EndsWith(".txt") || finfo.Name.EndsWith(".rfa"))
                {
                    newPath = RfaDir + finfo.Name;
                }
                else
                {
                    newPath = TextureDir + finfo.Name;
                }
                // A file that cannot be copied stops the import; the caller reports the error.
                File.Copy(file, newPath, true);
                extracted.Add(newPath);
            }
            return extracted;
        }

        /// <summary>
        /// Which importer runs depends on the catalogue stored by OpenCatalogue, so that call must
        /// come before the package arrives. Any other command value gets no import and completes
        /// with AddonError.Not_supported.
        /// </summary>
        protected override void ProcessFilesOfDirectory(string aPath, StringCompletedCallback callback)
        {
            var catalogue = this.catalogue;
            try
            {
                // A package holding a zip is a plug-in update: App.OnShutdown hands it to the updater.
                if (Directory.GetFiles(aPath, "*.zip").Length > 0)
                {
                    App.UpdateZipFile = GetExtractedFiles(aPath).First(x => x.EndsWith(".zip"));
                    callback.Completed(0);
                    return;
                }
                // Material and colour swatch packages are parsed the same way; the choice between
                // them is made inside the Revit event, from the catalogue open when the package
                // arrived.
                if (this.catalogue == AddonCommand.KBimTool_Materials || this.catalogue == AddonCommand.KBimTool_RALs)
                {

                    // When the package holds no .xml file, null is passed to the parser; whatever
                    // that throws is reported through the catch below as an invalid format.
                    var material = XmlParser.DeserializeElement<Material>(GetExtractedFiles(aPath).Where(x => x.EndsWith(".xml")).FirstOrDefault());
                    // Model changes have to run inside a Revit API context, so the import is
                    // queued with RevitEvent rather than run on this thread. Exceptions thrown
                    // later inside the queued action are not caught here.
                    RevitEvent.Raise((app) =>
                    {
                        if(catalogue == AddonCommand.KBimTool_Materials)
                        {
                            elementHandler.ImportMaterial(app, material, callback);
                        }
                        else
                        {
                            elementHandler.ImportRALs(app, material, callback);
                        }
                        
                    });

                    
                }
                else if (this.catalogue == AddonCommand.KBimTool_Sandwiches)
                {
                    var sandwich = XmlParser.DeserializeElement<Sandwich>(GetExtractedFiles(aPath).Where(x => x.EndsWith(".xml")).FirstOrDefault());
                    RevitEvent.Raise((app) =>
                    {
                        this.elementHandler.ImportSandwich(app, sandwich, callback);
                    });
                }
                else if (this.catalogue == AddonCommand.KBimTool_Objects)
                {
                    var files = GetExtractedFiles(aPath);

                    var family = XmlParser.DeserializeElement<Family>(files.Where(x => x.EndsWith(".xml")).FirstOrDefault());
                    RevitEvent.Raise((app) =>
                    {
                        this.elementHandler.ImportObjects(app, family, callback);
                    });
                }
                else if (this.catalogue == AddonCommand.KBimTool_Cadastre)
                {
                    var files = GetExtractedFiles(aPath);
                    var svg = files.Where(x => x.EndsWith(".svg")).FirstOrDefault();
                    var txt = files.Where(x => x.EndsWith(".txt")).FirstOrDefault();
                    // Every .png and .jpg file goes with the drawing, including the "ortho_"
                    // images that were copied into RvtDir.
                    var additionalFiles = files.Where(x => x.EndsWith(".png") || x.EndsWith(".jpg"));
                    RevitEvent.Raise((app) =>
                    {
                        this.elementHandler.ImportCadastre(app, svg, txt, additionalFiles, callback);
                    });
                }
                else if (this.catalogue == AddonCommand.KBimTool_CADDetails)
                {

                    var detail = XmlParser.DeserializeElement<TalriTor.Catalogues.Objects.Detail>(GetExtractedFiles(aPath).Where(x => x.EndsWith(".xml")).FirstOrDefault());
                    RevitEvent.Raise((app) =>
                    {
                        this.elementHandler.ImportDetail(app, detail, callback);
                    });

                    
                }
                else
                {
                    callback.Completed(catalogue?.ToString(), (int)AddonError.Not_supported);
                }
            }
            catch (Exception exc)
            {
                // Only failures while extracting or parsing reach this point; the callback gets
                // the message together with the invalid-format code.
                callback.Completed(exc.Message, (int)AddonError.Invalid_format);
            }
        }


        protected override void InitHandlers(ref List<AddonHandlerBase> handlers)
        {
            return;
        }

        /// <summary>
        /// Stored proxy credentials are offered once, on the first request for the saved address.
        /// After that the counter is never reset, so later requests, including retries after a
        /// rejected login, always show the login form.
        /// </summary>
        protected override void GetCredentialsForRealm(string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback callback)
        {
            string address = aResourceURI;
            if (address == Properties.Settings.Default.ProxyAddress && !String.IsNullOrEmpty(Properties.Settings.Default.ProxyUsername) && !String.IsNullOrEmpty(Properties.Settings.Default.ProxyPassword) && credentialsAttemptFromSettings == 0)
            {
                credentialsAttemptFromSettings++;
                callback.Completed(Properties.Settings.Default.ProxyUsername, StoredProxyPassword(), (int)Authentization.OK);
                return;
            }

            var form = new ProxyLoginForm(address);
            if (form.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // Username and password are saved to the user settings only when the user asks for
                // it, and they replace any earlier saved proxy address. The password is kept
                // encrypted for the current user.
                if (form.Remember)
                {
                    Properties.Settings.Default.ProxyAddress = address;
                    Properties.Settings.Default.ProxyUsername = form.Username;
                    Properties.Settings.Default.ProxyPassword = Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(form.Password), null, DataProtectionScope.CurrentUser));
                    Properties.Settings.Default.Save();
                }
                callback.Completed(form.Username, form.Password, (int)Authentization.OK);
            }
            else
            {
                callback.Completed((int)Authentization.Cancel);
            }
        }

        /// <summary>
        /// The saved proxy password, decrypted for the current user; a password saved in plain
        /// text by an earlier version is returned as it is.
        /// </summary>
        private static string StoredProxyPassword()
        {
            string stored = Properties.Settings.Default.ProxyPassword;
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser));
            }
            catch (Exception)
            {
                return stored;
            }
        }


        private ProgressWindow progressWindow;
        protected override MelroBex.ProgressWindow CreateProgressWindow(IntPtr mainWindow)
        {
            this.progressWindow = new ProgressWindow();
            return this.progressWindow;
        }

        protected override bool OnDoEvents()
        {
            // Pumps the Windows Forms message queue so that progress windows keep repainting while
            // long work runs on the UI thread.
            System.Windows.Forms.Application.DoEvents();
            return true;
        }

        public ProgressForm GetProgressForm()
        {
            // Null before CreateProgressWindow, and once an importer has closed the shared form.
            var form = this.progressWindow?.ProgressForm;
            return form == null || form.IsDisposed ? null : form;
        }
    }
}
