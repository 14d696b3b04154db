/*
 * Implements the framework Addon for Revit. It plugs in this project's settings, request,
 * attribute and status handlers, and imports downloaded catalogue packages into the open document.
 * OpenCatalogue records which catalogue is open. ProcessFilesOfDirectory later uses that choice to
 * copy the package files into the configured folders, deserialize the XML description and queue
 * the matching ElementImportHandler call through RevitEvent. Init must run before any import,
 * because it creates elementHandler. Proxy credentials are taken once from saved settings; after
 * that a login dialog asks for them and can store them encrypted for the current Windows user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

using MelroBex;
using MelroBex.Handlers;

using TalriTor.Catalogues.Forms;
using TalriTor.Catalogues.Objects;
using TalriTor.Common;
using TalriTor.Common.Objects;

using Autodesk.Revit.UI;

using System.IO;
using Process = System.Diagnostics.Process;

namespace TalriTor.Addon
{
    class RevitAddon : MelroBex.Addon
    {
        private AttributeHandler attributeHandler;
        /// <summary>
        /// Created on first access. InitRequestsHandler and InitAttributeHandler both go through
        /// this property, so they share the same instance.
        /// </summary>
        public AttributeHandler AttributeHandler
        {
            get
            {
                if ( attributeHandler == null )
                    attributeHandler = new AttributeHandler();
                return attributeHandler;
            }
        }

        /// <summary>
        /// Counts automatic attempts with saved proxy credentials. Nothing here resets it, so saved
        /// credentials are offered at most once per RevitAddon object.
        /// </summary>
        private int credentialsAttemptFromSettings = 0;

        /// <summary>
        /// These three folders are read once in the constructor. File names are appended directly
        /// to them, so each must end with a path separator to point inside the folder.
        /// </summary>
        private String RvtDir { get; set; }
        private String RfaDir { get; set; }
        private String TextureDir { get; set; }

        protected ElementImportHandler elementHandler;

        private AddonCommand catalogue;

        private ProgressWindow progressWindow;

        public RevitAddon(String configFile) :
            base( false, false,  10, new BTVersion { major = 2, minor = 1, build = 0 }, configFile )
        {
            RvtDir = Settings.Instance.FilesDir;
            RfaDir = Settings.Instance.FamiliesDir;
            TextureDir = Settings.Instance.TextureDir;
        }

        /// <summary>
        /// The stored catalogue stays in force until the next call and decides how
        /// ProcessFilesOfDirectory treats a package.
        /// </summary>
        public void OpenCatalogue( AddonCommand catalogue )
        {
            this.catalogue = catalogue;
            ExecuteAddonCommand( catalogue );
        }

        /// <summary>
        /// Initialize Addon
        /// </summary>
        /// <param name="brand">BIM program identifier</param>
        public void Init( String brand )
        {
            // The host process's main window handle is passed to InitAddon.
            Process proc = Process.GetCurrentProcess();
            System.IntPtr procHandle = proc.MainWindowHandle;
            InitAddon( procHandle, "revit", brand, true );

            InitServer( 24001, 100 );

            // elementHandler is created only here; a queued import that runs before Init would
            // find it null.
            elementHandler = new ElementImportHandler();
        }

        protected override StatusHandler InitStatusHandler()
        {
            return new AddonStatusHandler();
        }

        /// <summary>
        /// Returns the shared singleton, so every caller works with the same settings object.
        /// </summary>
        protected override ProjectSettings CreateProjectSettings() {
            return ProjectSettingsCS.Instance;
        }

        protected override RequestsHandler InitRequestsHandler()
        {
            return new RequestHandler( this, AttributeHandler );
        }

        protected override IAttributeHandler InitAttributeHandler()
        {
            return AttributeHandler;
        }

        /// <summary>
        /// Copies every file in aPath into a target folder chosen by its name and returns the new
        /// paths. Project-type files and ortho images go to RvtDir, .txt and .rfa go to RfaDir, and
        /// everything else goes to TextureDir.
        /// </summary>
        private IEnumerable<String> GetExtractedFiles( String aPath )
        {
            // Directory.GetFiles without a search option lists only top-level files, so subfolders
            // in the package are ignored.
            String[] files = System.IO.Directory.GetFiles( aPath );
            List<String> result = new List<String>();
            foreach ( String file in files )
            {
                FileInfo currentFile = new FileInfo( file );

                String newFilepath;

                // The suffix checks are case-sensitive. "ortho_1.png" goes to RvtDir, "plan.png"
                // goes to TextureDir, and "A.RVT" also lands in TextureDir.
                if ( currentFile.Name.EndsWith( ".rvt" )
                    || currentFile.Name.EndsWith( ".xml" )
                    || currentFile.Name.EndsWith( ".svg" )
                    || currentFile.Name.EndsWith( ".dwg" )
                    || ( currentFile.Name.StartsWith( "ortho_" ) && ( currentFile.Name.EndsWith( ".png" ) || currentFile.Name.EndsWith( ".jpg" ) ) ) )
                    newFilepath = RvtDir + currentFile.Name;
                else if ( currentFile.Name.EndsWith( ".txt" ) || currentFile.Name.EndsWith( ".rfa" ) )
                    newFilepath = RfaDir + currentFile.Name;
                else
                    newFilepath = TextureDir + currentFile.Name;

                // Existing files are overwritten. A file that fails to copy stops the import, and
                // the caller reports the error.
                System.IO.File.Copy( file, newFilepath, true );
                result.Add( newFilepath );
            }

            return result;
        }

        protected override void ProcessFilesOfDirectory( String aPath, StringCompletedCallback callback )
        {
            try
            {
                // A catalogue value that matches no branch does nothing, and the callback is never
                // called.
                if ( catalogue == AddonCommand.KBimTool_Materials || catalogue == AddonCommand.KBimTool_RALs )
                {
                    // FirstOrDefault gives null when the package has no .xml file, and that null
                    // is what gets deserialized.
                    Material material = XmlParser.DeserializeElement<Material>( GetExtractedFiles( aPath ).Where( x => x.EndsWith( ".xml" ) ).FirstOrDefault() );
                    // Revit API calls must run in a valid Revit context, so the import is queued
                    // through RevitEvent instead of being run directly. The delegate uses the
                    // catalogue open when the package arrived.
                    AddonCommand materialCatalogue = catalogue;
                    RevitEvent.Raise( delegate ( UIApplication app )
                    {
                        if ( materialCatalogue == AddonCommand.KBimTool_Materials )
                            elementHandler.ImportMaterial( app, material, callback );
                        else
                            elementHandler.ImportRALs( app, material, callback );
                    } );
                }
                else if ( catalogue == AddonCommand.KBimTool_Sandwiches )
                {
                    Sandwich sandwich = XmlParser.DeserializeElement<Sandwich>(
                        GetExtractedFiles( aPath ).Where( x => x.EndsWith( ".xml" ) ).FirstOrDefault() );
                    RevitEvent.Raise( delegate ( UIApplication app )
                    {
                        elementHandler.ImportSandwich( app, sandwich, callback );
                    } );
                }
                else if ( catalogue == AddonCommand.KBimTool_Objects )
                {
                    Common.Objects.Family family = XmlParser.DeserializeElement<Common.Objects.Family>( 
                        GetExtractedFiles( aPath ).Where( x => x.EndsWith( ".xml" ) ).FirstOrDefault() );
                    RevitEvent.Raise( delegate ( UIApplication app )
                    {
                        elementHandler.ImportObjects( app, family, callback );
                    } );
                }
                else if ( catalogue == AddonCommand.KBimTool_Cadastre )
                {
                    // The copied paths are kept in one list, so the three queries below do not
                    // copy the files again.
                    IEnumerable<String> files = GetExtractedFiles( aPath );
                    string svg = files.Where( x => x.EndsWith( ".svg" ) ).FirstOrDefault();
                    string txt = files.Where(x => x.EndsWith(".txt")).FirstOrDefault();
                    // Takes every .png or .jpg, including ortho images in RvtDir and other images
                    // in TextureDir.
                    IEnumerable<String> additionalFiles = files.Where( x => x.EndsWith( ".png" ) || x.EndsWith( ".jpg" ) );
                    RevitEvent.Raise( delegate ( UIApplication app )
                    {
                        elementHandler.ImportCadastre( app, svg, txt, additionalFiles, callback );
                    } );
                } else if ( catalogue == AddonCommand.KBimTool_CADDetails )
                {
                    Detail detail = XmlParser.DeserializeElement<Detail>(
                        GetExtractedFiles( aPath ).Where( x => x.EndsWith( ".xml" ) ).FirstOrDefault() );
                    RevitEvent.Raise( delegate ( UIApplication app )
                    {
                        elementHandler.ImportDetail( app, detail, callback );
                    } );
                }

            }
            catch ( Exception ex )
            {
                // Only exceptions thrown before queuing are caught here, for example from copying
                // or deserializing. They are reported with the message and code -5. The queued
                // imports run later, outside this try block.
                callback.Completed( ex.Message, -5 );
            }
        }

        /// <summary>
        /// No extra handlers are registered.
        /// </summary>
        protected override void InitHandlers( ref List<AddonHandlerBase> handlers )
        {
        }

        protected override void GetCredentialsForRealm( string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback callback )
        {
            String address = aResourceURI;

            // Saved credentials are used only for the remembered proxy address, only when both
            // login and password are stored, and only on the first attempt.
            if ( address == Properties.Settings.Default.ProxyAddress 
                && !String.IsNullOrEmpty( Properties.Settings.Default.ProxyUsername )
                && !String.IsNullOrEmpty(Properties.Settings.Default.ProxyPassword) 
                && credentialsAttemptFromSettings == 0 )
            {
                // The counter is raised before answering, so if these credentials fail, the next
                // request shows the dialog.
                credentialsAttemptFromSettings++;
                callback.Completed( Properties.Settings.Default.ProxyUsername, StoredProxyPassword(), 0 );
                return;
            }

            ProxyLoginForm form = new ProxyLoginForm( address );
            // ShowDialog is modal, so the framework request waits until the user closes the form.
            DialogResult dialogResult = form.ShowDialog();
            if ( dialogResult == DialogResult.OK )
            {
                // With Remember ticked, the address and login are written to user settings so the
                // automatic attempt can use them next time; the password encrypted for the user.
                if ( form.Remember )
                {
                    Properties.Settings.Default.ProxyAddress = address;
                    Properties.Settings.Default.ProxyUsername = form.Username;
                    // The password is UTF-8 encoded, encrypted with DPAPI for the current user and
                    // stored as Base64.
                    Properties.Settings.Default.ProxyPassword = Convert.ToBase64String( ProtectedData.Protect( Encoding.UTF8.GetBytes( form.Password ), null, DataProtectionScope.CurrentUser ) );
                    Properties.Settings.Default.Save();
                }
                callback.Completed( form.Username, form.Password, 0 );
            }
            else
            {
                // -1 without credentials when the dialog is cancelled or closed.
                callback.Completed( -1 );
            }
        }

        /// <summary>
        /// The saved proxy password decrypted for the current user. A password saved in plain text
        /// by an earlier version is returned unchanged.
        /// </summary>
        private static String StoredProxyPassword()
        {
            String stored = Properties.Settings.Default.ProxyPassword;
            try
            {
                // Reverses the save step: Base64 decoding, then DPAPI decryption for the current
                // user, then UTF-8 decoding.
                return Encoding.UTF8.GetString( ProtectedData.Unprotect( Convert.FromBase64String( stored ), null, DataProtectionScope.CurrentUser ) );
            }
            catch (Exception)
            {
                return stored;
            }
        }

        protected override ProgressWindow CreateProgressWindow( System.IntPtr mainWindow )
        {
            // The window is kept so GetProgressForm can reach its form later.
            progressWindow = new ProgressWindow();
            return progressWindow;
        }

        protected override bool OnDoEvents()
        {
            // Processes pending WinForms messages so the host UI keeps responding, then always
            // returns true.
            Application.DoEvents();
            return true;
        }

        public ProgressForm GetProgressForm()
        {
            // progressWindow is null until CreateProgressWindow has run.
            return progressWindow.ProgressForm;
        }
    }

    /// <summary>
    /// Supplies localization reloads and host details to the framework's status requests.
    /// </summary>
    class AddonStatusHandler : StatusHandler
    {
        public override void ReloadLocalizations()
        {
            App.mainApp.ReloadLocalization();
        }

        public override bool GetAddonInfo( ref Newtonsoft.Json.Linq.JObject json )
        {
            json[ "BUILD" ] = "6.8.2019";
            json[ "NAME" ] = App.currentPlugin.Name;

            // Host fields come from App's static members; the language is upper-cased.
            json[ "SERVER" ] = App.currentPlugin.AutodeskProduct;
            json[ "SERVER_BUILD" ] = App.revitBuild;
            json[ "SERVER_LANGUAGE" ] = App.lang.ToUpper();
            json[ "SERVER_RELEASE" ] = App.revitRelease;
            json[ "SERVER_VERSION" ] = App.revitVersion;

            json[ "VERSION" ] = App.currentPlugin.AppVersion;

            return true;
        }

    }
}
