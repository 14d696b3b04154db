/*
 * Exchanges project settings as JSON between the add-on framework and the active Revit document.
 * Reads and writes are both queued through RevitEvent.Raise, so the Do methods run later with a
 * UIApplication and report through the callback instead of a return value. A read starts from the
 * JSON last saved through InfoGenerator, then overlays live project information: the GUID, name,
 * address, client name and site coordinates in degrees. A write saves the whole JSON through
 * InfoGenerator first, then copies the known fields back into project information and site
 * location inside one transaction.
 */
using System;
using System.Linq;
using System.Text;

using MelroBex;
using TalriTor.Common;

using Newtonsoft.Json.Linq;

namespace TalriTor.Addon
{
    class ProjectSettingsCS : ProjectSettings
    {
        /// <summary>
        /// Name given to the transaction that DoWriteSystemProperties starts.
        /// </summary>
        public static string SavingSettingsTransactionName = "TalriTor - saving settings";

        /// <summary>
        /// Lazy&lt;T&gt; with a factory uses thread-safe creation by default, so Instance yields a
        /// single shared object.
        /// </summary>
        private static readonly Lazy<ProjectSettingsCS>
            initializer = new Lazy<ProjectSettingsCS>( () => new ProjectSettingsCS() );

        public static ProjectSettingsCS Instance { get { return initializer.Value; } }
        /// <summary>
        /// Private, so Instance is the only way to obtain an object.
        /// </summary>
        private ProjectSettingsCS()
        {
        }

        /// <summary>
        /// Always returns true with a freshly constructed TPoint3D, so no offset is taken from the
        /// document.
        /// </summary>
        public override bool GetCoordinateSystemOffset( out TPoint3D offset )
        {
            offset = new TPoint3D();
            return true;
        }

        /// <summary>
        /// Returns at once; the JSON arrives through the callback once Revit runs the queued event.
        /// </summary>
        public override void ReadSystemProperties( JsonCompletedCallback callback )
        {
            RevitEvent.Raise( delegate ( Autodesk.Revit.UI.UIApplication app )
            {
                DoReadSystemProperties( app, callback );
            } );
        }

        public void DoReadSystemProperties( Autodesk.Revit.UI.UIApplication app, MelroBex.JsonCompletedCallback callback )
        {
            if ( app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null )
            {
                // With no open document, code 0 is reported without any JSON object.
                callback.Completed( 0 );
                return;
            }
            Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;

            InfoGenerator generator = new InfoGenerator();
            Newtonsoft.Json.Linq.JObject jAdditionalInfo = null;
            // A missing setting or a null string leaves jAdditionalInfo null, so the read starts
            // from an empty object below.
            if ( generator.HasSettingData( doc ) )
            {
                string data = generator.GetSettingData( doc );
                if ( data != null )
                {
                    // JObject.Parse throws on text that is not a JSON object. Nothing here catches
                    // it, so the callback is not reached.
                    jAdditionalInfo = Newtonsoft.Json.Linq.JObject.Parse( data );
                }
            }
            if ( jAdditionalInfo == null )
            {
                jAdditionalInfo = new JObject();
            }

            // These keys always overwrite the stored values, so the document's current values win
            // over saved JSON.
            jAdditionalInfo[ "GUID" ] = doc.ProjectInformation.UniqueId;
            jAdditionalInfo[ "PROJECTNAME" ] = doc.ProjectInformation.Name;
            // Line breaks become semicolons, so "A\nB" is sent as "A;B". DoWriteSystemProperties
            // reverses this.
            jAdditionalInfo[ "SITEFULLADDRESS" ] = doc.ProjectInformation.Address != null ? doc.ProjectInformation.Address.Replace( "\n", ";" ) : String.Empty;
            // Stored name parts stay while they still make up the client name; otherwise the whole
            // name is sent as the given name.
            string[] nameParts = { "CLIENT_PREFIXTITLE", "CLIENT_GIVENNAME", "CLIENT_MIDDLENAME", "CLIENT_FAMILYNAME", "CLIENT_SUFFIXTITLE" };
            // For example, stored given name "X", family name "Y" and ClientName "X Y" join to "X
            // Y", so the parts are kept. If ClientName is "Z", every part is removed and
            // CLIENT_GIVENNAME becomes "Z".
            if ( !jAdditionalInfo.ContainsKey( "CLIENT_GIVENNAME" ) || String.Join( " ", nameParts.Where( jAdditionalInfo.ContainsKey ).Select( p => jAdditionalInfo[ p ] ) ).Trim() != doc.ProjectInformation.ClientName )
            {
                Array.ForEach( nameParts, p => jAdditionalInfo.Remove( p ) );
                jAdditionalInfo[ "CLIENT_GIVENNAME" ] = doc.ProjectInformation.ClientName;
            }

            try
            {
                // Radians are converted to degrees, so 0.8727 rad becomes about 50.0°. If reading
                // the site location throws, both keys are skipped.
                jAdditionalInfo[ "PLACE_LATITUDE" ] = doc.SiteLocation.Latitude * 180 / Math.PI;
                jAdditionalInfo[ "PLACE_LONGITUDE" ] = doc.SiteLocation.Longitude * 180 / Math.PI;
            }
            catch (Exception) { }

            // Code 0 together with the merged JSON.
            callback.Completed( jAdditionalInfo, 0 );
        }

        /// <summary>
        /// Queued like the read; the result code arrives later through the callback.
        /// </summary>
        public override void WriteSystemProperties( JObject properties, IntCompletedCallback callback )
        {
            RevitEvent.Raise( delegate ( Autodesk.Revit.UI.UIApplication app )
            {
                DoWriteSystemProperties( app, properties, callback );
            } );
        }

        public void DoWriteSystemProperties( Autodesk.Revit.UI.UIApplication app, JObject jsonProperties, MelroBex.IntCompletedCallback callback )
        {
            // A null JSON object or no open document reports 0 and nothing is saved.
            if ( jsonProperties == null || app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null )
            {
                callback.Completed( 0 );
                return;
            }
            Autodesk.Revit.DB.Document doc = app.ActiveUIDocument.Document;

            InfoGenerator generator = new InfoGenerator();
            // The whole JSON is stored first, outside the transaction below. This keeps fields
            // that have no Revit counterpart, so a later read returns them again. If it cannot be
            // stored, nothing is changed and the failure is reported.
            if ( !generator.SaveSettingData( doc, jsonProperties.ToString( Newtonsoft.Json.Formatting.None ) ) )
            {
                callback.Completed( -1 );
                return;
            }

            // If an exception occurs before Commit, the using block disposes the transaction while
            // it is still uncommitted.
            using ( Autodesk.Revit.DB.Transaction t = new Autodesk.Revit.DB.Transaction( doc ) )
            {
                t.Start( SavingSettingsTransactionName );
                // Only keys that are present change the document; absent keys leave project
                // information as it is.
                if ( jsonProperties.ContainsKey( "PROJECTNAME" ) )
                    doc.ProjectInformation.Name = jsonProperties[ "PROJECTNAME" ] != null ? jsonProperties[ "PROJECTNAME" ].ToString() : String.Empty;
                // Semicolons become line breaks again, reversing the read.
                if ( jsonProperties.ContainsKey( "SITEFULLADDRESS" ) )
                    doc.ProjectInformation.Address = jsonProperties[ "SITEFULLADDRESS" ] != null ? jsonProperties[ "SITEFULLADDRESS" ].ToString().Replace( ";", "\n" ) : String.Empty;

                // Degrees are converted back to radians, so 50.0° becomes about 0.8727 rad. A
                // missing or non-numeric value is ignored and leaves its coordinate unchanged.
                try
                {
                    if ( jsonProperties.ContainsKey( "PLACE_LATITUDE" ) )
                        doc.SiteLocation.Latitude = (double)jsonProperties[ "PLACE_LATITUDE" ] / 180.0 * Math.PI;
                }
                catch (Exception) { }
                try
                {
                    if ( jsonProperties.ContainsKey( "PLACE_LONGITUDE" ) )
                        doc.SiteLocation.Longitude = (double)jsonProperties[ "PLACE_LONGITUDE" ] / 180.0 * Math.PI;
                }
                catch (Exception) { }

                // The client name is rebuilt in a fixed order, with a space after each part, then
                // trimmed. Given "X" and family "Y" give "X Y". Because the assignment below is
                // unconditional, JSON with no name keys sets ClientName to an empty string.
                StringBuilder cn = new StringBuilder();
                if ( jsonProperties.ContainsKey( "CLIENT_PREFIXTITLE" ) )
                    cn.AppendFormat( "{0} ", jsonProperties[ "CLIENT_PREFIXTITLE" ] );
                if ( jsonProperties.ContainsKey( "CLIENT_GIVENNAME" ) )
                    cn.AppendFormat( "{0} ", jsonProperties[ "CLIENT_GIVENNAME" ] );
                if ( jsonProperties.ContainsKey( "CLIENT_MIDDLENAME" ) )
                    cn.AppendFormat( "{0} ", jsonProperties[ "CLIENT_MIDDLENAME" ] );
                if ( jsonProperties.ContainsKey( "CLIENT_FAMILYNAME" ) )
                    cn.AppendFormat( "{0} ", jsonProperties[ "CLIENT_FAMILYNAME" ] );
                if ( jsonProperties.ContainsKey( "CLIENT_SUFFIXTITLE" ) )
                    cn.AppendFormat( "{0} ", jsonProperties[ "CLIENT_SUFFIXTITLE" ] );
                doc.ProjectInformation.ClientName = cn.ToString().Trim();

                t.Commit();


            }
            // Reached after Commit; success is reported as 0.
            callback.Completed( 0 );
        }
    }
}
