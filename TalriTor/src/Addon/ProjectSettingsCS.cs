/*
 * Maps the active Revit project to and from a JSON settings object for the MelroBex add-on
 * framework. Reads and writes are queued with RevitEvent.Raise, and the public Do methods do the
 * work with the UIApplication that the event supplies. Reading starts from the JSON last stored by
 * InfoGenerator and lays the live project fields over it. Writing stores the incoming JSON first,
 * then copies selected keys back into project information and site location in one transaction.
 * Everything goes through one lazily built instance.
 */
using System;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using MelroBex;
using TalriTor.Common;

namespace TalriTor.Addon
{
    class ProjectSettingsCS : ProjectSettings
    {
        /// <summary>
        /// Transaction name for the write below; App's DocumentChanged handler skips transactions
        /// with this name, so a save made here is not reported back to the add-on as a project
        /// change.
        /// </summary>
        public static string SavingSettingsTransactionName = "TalriTor - saving settings";

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the instance once, on the first read of
        /// Instance, even when several threads read it at once; the private constructor prevents
        /// any other instance.
        /// </summary>
        private static readonly Lazy<ProjectSettingsCS> initializer = new Lazy<ProjectSettingsCS>(() => new ProjectSettingsCS());
        public static ProjectSettingsCS Instance
        {
            get { return initializer.Value; }
        }

        private ProjectSettingsCS()
        {
        }

        /// <summary>
        /// Always succeeds and hands back a default-constructed TPoint3D, so callers get no
        /// coordinate offset from this class.
        /// </summary>
        public override bool GetCoordinateSystemOffset(out TPoint3D offset)
        {
            offset = new TPoint3D();
            return true;
        }

        public override void ReadSystemProperties(JsonCompletedCallback callback)
        {
            // The Revit API work runs inside the queued Revit event, and the callback is completed
            // from within that action.
            RevitEvent.Raise((app) =>
            {
                DoReadSystemProperties(app, callback);
            });
        }

        public void DoReadSystemProperties(UIApplication app, JsonCompletedCallback callback)
        {
            // With no open document the callback receives no JSON, only the no-error code through
            // its int overload.
            if (app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
            {
                ((IntCompletedCallback)callback).Completed((int)AddonError.None);
                return;
            }
            Document doc = app.ActiveUIDocument.Document;
            InfoGenerator infoGenerator = new InfoGenerator();
            JObject jsonSettings = null;
            // The stored settings are the base, so keys this method does not set, such as custom
            // entries, are passed back unchanged.
            if (infoGenerator.HasSettingData(doc))
            {
                string data = infoGenerator.GetSettingData(doc);
                if (data != null)
                {
                    jsonSettings = JObject.Parse(data);
                }
            }
            if (jsonSettings == null)
            {
                jsonSettings = new JObject();
            }

            // These three keys always come from the live project and overwrite any stored values
            // with the same names.
            jsonSettings["GUID"] = doc.ProjectInformation.UniqueId;
            jsonSettings["PROJECTNAME"] = doc.ProjectInformation.Name;
            // Address lines are joined with ";" for the catalogue; DoWriteSystemProperties turns
            // ";" back into "\n".
            jsonSettings["SITEFULLADDRESS"] = doc.ProjectInformation.Address != null ? doc.ProjectInformation.Address.Replace("\n", ";") : String.Empty;
            // The stored name parts are kept while they still make up the client name; a name
            // changed in the project is sent whole as the given name.
            string[] nameParts = { "CLIENT_PREFIXTITLE", "CLIENT_GIVENNAME", "CLIENT_MIDDLENAME", "CLIENT_FAMILYNAME", "CLIENT_SUFFIXTITLE" };
            // Missing parts are skipped before joining, so stored prefix P, given G and family F
            // join to "P G F". If the project's client name is still "P G F", the parts stay; if
            // it has become "X Y", they are replaced.
            if (!jsonSettings.ContainsKey("CLIENT_GIVENNAME") || String.Join(" ", nameParts.Where(jsonSettings.ContainsKey).Select(p => jsonSettings[p])).Trim() != doc.ProjectInformation.ClientName)
            {
                // All five parts are removed first, because the write side joins every part
                // present; otherwise an old prefix or family name would be joined again with the
                // new whole name.
                Array.ForEach(nameParts, p => jsonSettings.Remove(p));
                jsonSettings["CLIENT_GIVENNAME"] = doc.ProjectInformation.ClientName;
            }
            // SiteLocation is in radians and is sent in decimal degrees, e.g. 0.8727 × 180 / π ≈
            // 50.0. An exception keeps the stored value, or no key, for the coordinate that failed
            // and for any after it.
            try
            {
                jsonSettings["PLACE_LATITUDE"] = doc.SiteLocation.Latitude * 180.0 / Math.PI; //dd
                jsonSettings["PLACE_LONGITUDE"] = doc.SiteLocation.Longitude * 180.0 / Math.PI; //dd
            }
            catch { }

            callback.Completed(jsonSettings, (int)AddonError.None);
        }

        public override void WriteSystemProperties(JObject properties, IntCompletedCallback callback)
        {
            // Queued the same way as the read, so the project is changed inside a Revit event.
            RevitEvent.Raise((app) =>
            {
                DoWriteSystemProperties(app, properties, callback);
            });
        }

        public void DoWriteSystemProperties(UIApplication app, JObject jsonProperties, IntCompletedCallback callback)
        {
            // A null payload or no open document is reported as success, and nothing is changed.
            if (jsonProperties == null || app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
            {
                callback.Completed((int)AddonError.None);
                return;
            }

            Document doc = app.ActiveUIDocument.Document;

            InfoGenerator infoGenerator = new InfoGenerator();
            // The raw JSON is stored before the transaction below is opened and outside it, so it
            // stays stored even if the project fields fail to update. When it cannot be stored,
            // nothing is changed and the failure is reported.
            if (!infoGenerator.SaveSettingData(doc, jsonProperties.ToString(Newtonsoft.Json.Formatting.None)))
            {
                callback.Completed(-1);
                return;
            }

            // Every project-field edit below goes into this one transaction and is committed
            // together at the end.
            using (Transaction tran = new Transaction(doc))
            {
                tran.Start(ProjectSettingsCS.SavingSettingsTransactionName);

                // Only keys present in the payload are written. A key whose JSON value is null
                // gives an empty name, since that token's ToString is empty.
                if (jsonProperties.ContainsKey("PROJECTNAME"))
                {
                    doc.ProjectInformation.Name = jsonProperties["PROJECTNAME"] != null ? jsonProperties["PROJECTNAME"].ToString() : String.Empty;
                }
                if (jsonProperties.ContainsKey("SITEFULLADDRESS"))
                {
                    // Each ";" becomes "\n", the separator the read side turns back into ";".
                    doc.ProjectInformation.Address = jsonProperties["SITEFULLADDRESS"] != null ? jsonProperties["SITEFULLADDRESS"].ToString().Replace(";", "\n") : String.Empty;
                }
                try
                {
                    if (jsonProperties.ContainsKey("PLACE_LATITUDE"))
                    {
                        // Degrees back to radians: 50.0 × π / 180 ≈ 0.8727. A value that is not
                        // numeric throws, and the catch then leaves that coordinate as it is.
                        double value = (double)jsonProperties["PLACE_LATITUDE"];
                        doc.SiteLocation.Latitude = value / 180.0 * Math.PI; //deg -> rad
                    }
                }
                catch { }
                // Same conversion as latitude; a failure here does not undo a latitude already
                // set.
                try
                {
                    if (jsonProperties.ContainsKey("PLACE_LONGITUDE"))
                    {
                        double value = (double)jsonProperties["PLACE_LONGITUDE"];
                        doc.SiteLocation.Longitude = value / 180.0 * Math.PI; //deg -> rad
                    }
                }
                catch { }

                // Unlike the keys above, the client name is always rewritten. The parts present
                // are joined in the fixed order prefix, given, middle, family, suffix, each
                // followed by a space, so "P", "G", "F" become "P G F" after Trim. A payload
                // without any of the five keys clears the client name.
                StringBuilder strBuilder = new StringBuilder();
                if (jsonProperties.ContainsKey("CLIENT_PREFIXTITLE"))
                    strBuilder.AppendFormat("{0} ", jsonProperties["CLIENT_PREFIXTITLE"]);
                if (jsonProperties.ContainsKey("CLIENT_GIVENNAME"))
                    strBuilder.AppendFormat("{0} ", jsonProperties["CLIENT_GIVENNAME"]);
                if (jsonProperties.ContainsKey("CLIENT_MIDDLENAME"))
                    strBuilder.AppendFormat("{0} ", jsonProperties["CLIENT_MIDDLENAME"]);
                if (jsonProperties.ContainsKey("CLIENT_FAMILYNAME"))
                    strBuilder.AppendFormat("{0} ", jsonProperties["CLIENT_FAMILYNAME"]);
                if (jsonProperties.ContainsKey("CLIENT_SUFFIXTITLE"))
                    strBuilder.AppendFormat("{0} ", jsonProperties["CLIENT_SUFFIXTITLE"]);
                doc.ProjectInformation.ClientName = strBuilder.ToString().Trim();

                tran.Commit();
            }
            callback.Completed((int)AddonError.None);
        }
    }
}
