/*
 * Reads wind-load settings from a JSON request and picks the walls and face walls whose type
 * carries user data with wind_load set to "1". It then runs a native computation over their
 * geometry. BuildingGeometry turns the chosen hosts into an XML string, and Compute sends that XML
 * with the chosen standard to AnchorComputer. The returned XML is loaded back into the same
 * geometry object, which then creates and places the resulting objects. HandleWindLoad is the
 * entry point: it passes Generate to RevitEvent.Raise, and each path in Generate reports its
 * outcome through callback.Completed.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using TalriTor.Common;
using MelroBex.UserData;
using torderel.Model.ExternalComputer;
using static torderel.Model.ExternalComputer.AnchorComputer;
using torderel.Model.Revit;
using torderel.View;
using MelroBex.Handlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace TalriTor.Generator
{
    /// <summary>
    /// Keeps no instance state beyond the constant, so one instance can serve many requests.
    /// </summary>
    public class WindLoadGenerator : IWindLoadHandler
    {
        /// <summary>
        /// Computation type passed as the first argument of SetConditions.
        /// </summary>
        private const string COMPUTATION_TYPE = "WINDLOAD";

        public WindLoadGenerator()
        {

        }

        public void Generate(
           UIApplication app,
           JObject parameters,
           HTTPRequestCallback callback)
        {
            // A null parameters object or no open document is reported as InternalServerError
            // before anything in the model is read.
            if (parameters == null || app.ActiveUIDocument == null || app.ActiveUIDocument.Document == null)
            {
                callback.Completed(HttpStatusCode.InternalServerError, "Missing active document", "");
                return;
            }

            var doc = app.ActiveUIDocument.Document;

            // Filter walls based on UserData property
            var wallItems = new FilteredElementCollector(doc).
                OfClass(typeof(Wall)).
                Cast<Wall>().
                Where(w => w.WallType.GetEntitySchemaGuids().Contains(UserDataStorage.SchemaGuid)).
                Cast<HostObject>().
                ToList();

            // Wall and FaceWall elements are both collected as HostObject, so one list feeds
            // LoadFaces.
            List<HostObject> hosts = new List<HostObject>();

            UserDataStorage dataManager = new UserDataStorage(doc);
            // These walls already passed the schema test on their WallType, so each type is read
            // straight from storage; only the exact value "1" selects the wall, and a missing
            // property falls back to "" and is skipped.
            foreach (var item in wallItems)
            {
                var wallType = doc.GetElement(item.GetTypeId()) as WallType;
                string data = dataManager.ReadData(wallType);

                // The parsed user data is disposed after each check, one object per type read.
                using (var solveriaData = new SolveriaUserData(data))
                {
                    if (solveriaData.GetProperties().GetUniquePropertyValueOrDefault("wind_load", "") == "1")
                        hosts.Add(item);
                }
            }

            // Filter FaceWalls based on UserData property
            var faceWallItems = new FilteredElementCollector(doc).
                OfClass(typeof(FaceWall)).
                Cast<FaceWall>();
            
            foreach (var faceWallItem in faceWallItems)
            {
                // The as-cast yields null when the type is not a WallType; such face walls, and
                // types without the user-data schema, are skipped before any data is read.
                var faceWallType = doc.GetElement(faceWallItem.GetTypeId()) as WallType;

                if (faceWallType == null ||
                    !faceWallType.GetEntitySchemaGuids().Contains(UserDataStorage.SchemaGuid))
                    continue;

                string data = dataManager.ReadData(faceWallType);

                using (var solveriaData = new SolveriaUserData(data))
                {
                    if (solveriaData.GetProperties().GetUniquePropertyValueOrDefault("wind_load", "") == "1")
                        hosts.Add(faceWallItem);
                }
            }

            // Having no qualifying host is not treated as an error: the request returns OK with a
            // message, and no geometry is built.
            if (hosts.Count < 1)
            {
                callback.Completed(HttpStatusCode.OK, "There is no wall to apply wind load polygons.", "");
                return;
            }

            // Created before the try so the finally block can close it on both success and
            // failure; it is also handed to CreateAndPlaceEticsObjects.
            var window = new ProgressWindow(App.lang);

            try
            {
                var geometry = new BuildingGeometry(doc, app.Application, false);
                geometry.SetTemplateFamilyPath(Common.Settings.Instance.LoadFamilyTemplate);
                geometry.LoadFaces(hosts);

                // Each request value is optional, and an absent key keeps the default shown: a
                // null standard, zeros, and terrain category 1. Numbers are parsed with
                // InvariantCulture, so "12.5" reads as 12.5 on any machine locale, and a value
                // that cannot be converted throws into the catch below.
                string standard = null;
                if (parameters.ContainsKey("STANDARD"))
                    standard = parameters["STANDARD"].ToString();

                double windArea = 0;
                if (parameters.ContainsKey("WIND_AREA"))
                    windArea = Convert.ToDouble(parameters["WIND_AREA"], CultureInfo.InvariantCulture);

                double placeAltitude = 0;
                if (parameters.ContainsKey("PLACE_ALTITUDE"))
                    placeAltitude = Convert.ToDouble(parameters["PLACE_ALTITUDE"], CultureInfo.InvariantCulture);

                double siteCoast = 0;
                if (parameters.ContainsKey("SITE_COAST"))
                    siteCoast = Convert.ToDouble(parameters["SITE_COAST"], CultureInfo.InvariantCulture);

                double insideTerrainDistance = 0;
                if (parameters.ContainsKey("INSIDE_TERRAIN_DISTANCE"))
                    insideTerrainDistance = Convert.ToDouble(parameters["INSIDE_TERRAIN_DISTANCE"], CultureInfo.InvariantCulture);

                int terrainCategory = 1;
                if (parameters.ContainsKey("TERRAIN_CATEGORY"))
                    terrainCategory = Convert.ToInt32(parameters["TERRAIN_CATEGORY"], CultureInfo.InvariantCulture);

                geometry.SetConditions(
                    COMPUTATION_TYPE,
                    0,
                    terrainCategory,
                    insideTerrainDistance,
                    windArea,
                    placeAltitude,
                    siteCoast,
                    0);

                // Round trip: the geometry is exported to XML, computed natively, and the result
                // XML is read back into the same object before objects are placed.
                string data = geometry.GetXmlString();
                string resultXmlData = Compute(data, standard);
                geometry.SetDataFromXmlString(resultXmlData);

                geometry.CreateAndPlaceEticsObjects(window, "Wind load generation is completed.");

                callback.Completed(HttpStatusCode.OK, "Wind load generation is completed.", "");
            }
            catch (System.Exception exception)
            {
                // Any failure, including the exception thrown by CheckResult, is shown in a
                // message box and also returned as InternalServerError with the same message.
                System.Windows.Forms.MessageBox.Show(exception.Message);
                callback.Completed(HttpStatusCode.InternalServerError, exception.Message, "");
            }
            finally
            {
                // Closes the progress window whatever the outcome.
                window?.Close();
            }
        }

        /// <summary>
        /// Configures the native library on every call (language "cs", region "CZ", the requested
        /// standard, report output off). It then sends the XML as UTF-8 bytes and returns what the
        /// library writes into the StringBuilder.
        /// </summary>
        private string Compute(string xmlData, string standard)
        {
            AnchorComputer.AC_Init(null, null);
            AnchorComputer.AC_SetLanguage("cs");
            AnchorComputer.AC_SetRegion("CZ");
            AnchorComputer.AC_SetStandardByCode(standard);
            AnchorComputer.AC_SetComputationReportEnabled(false, -1);

            // The output buffer is sized at five times the input length, so a 2,000-character XML
            // allows 10,000 characters of result. Its capacity is passed as the limit, and
            // CheckResult maps ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH should the library report it.
            var data = new StringBuilder(xmlData.Length * 5);
            // A 1000-byte buffer for error text, passed together with its length.
            var errorMessage = new byte[1000];
            byte[] xmlCharData = Encoding.UTF8.GetBytes(xmlData);
            var result = AnchorComputer.AC_Compute(xmlCharData, data, (uint)data.Capacity, errorMessage, (uint)errorMessage.Length);
            // Cleanup runs before the result is checked, so the library is released even when
            // CheckResult then throws.
            AnchorComputer.AC_Cleanup();

            CheckResult(result);

            return data.ToString();
        }

        /// <summary>
        /// Check result
        /// </summary>
        /// <param name="result">Computation result code</param>
        protected void CheckResult(int result)
        {
            // Any code other than ERR_SUCCESS throws. Listed codes use their enum name as the
            // message, ERR_ALGORITHM_NOT_APPLICABLE uses a fixed sentence in Czech, and an
            // unlisted code keeps the generic "ERROR".
            if (result != (int)AC_ErrorCodes.ERR_SUCCESS)
            {
                var msg = "ERROR";

                switch (result)
                {
                    case (int)AC_ErrorCodes.ERR_EMPTY_INPUT_GEOMETRY:
                        msg = "ERR_EMPTY_INPUT_GEOMETRY"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_INSULATION_TYPE:
                        msg = "ERR_INVALID_INSULATION_TYPE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_WIND_CAT_TYPE:
                        msg = "ERR_INVALID_WIND_CAT_TYPE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_MONTAGE_TYPE:
                        msg = "ERR_INVALID_MONTAGE_TYPE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_UNDERLAY_TYPE:
                        msg = "ERR_INVALID_UNDERLAY_TYPE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_TERRAIN_TYPE:
                        msg = "ERR_INVALID_TERRAIN_TYPE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_IN_SITU_FORCE:
                        msg = "ERR_INVALID_IN_SITU_FORCE"; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_SANDWICH_DEF_ID:
                        msg = "ERR_INVALID_SANDWICH_DEF_ID"; break;
                    case (int)AC_ErrorCodes.ERR_CANNOT_GENERATE:
                        msg = "ERR_CANNOT_GENERATE"; break;
                    case (int)AC_ErrorCodes.ERR_WIND_CAT_5:
                        msg = "ERR_WIND_CAT_5"; break;
                    case (int)AC_ErrorCodes.ERR_ALGORITHM_NOT_APPLICABLE:
                        msg = "Není možno stanovit počet kotev zjednodušeným výpočetem, protože budova je vyšší než 38 m."; break;
                    case (int)AC_ErrorCodes.ERR_INVALID_STRING_INPUT:
                        msg = "ERR_INVALID_STRING_INPUT"; break;
                    case (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH:
                        msg = "ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH"; break;
                    case (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH:
                        msg = "ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH"; break;
                }

                throw new System.Exception(msg);
            }
        }

        /// <summary>
        /// Does not call Generate directly but hands it to RevitEvent.Raise, which supplies the
        /// UIApplication, so the outcome reaches the caller only through callback.
        /// </summary>
        public void HandleWindLoad(JObject parameters, HTTPRequestCallback callback)
        {
            RevitEvent.Raise(app =>
            {
                Generate(app, parameters, callback);
            });
        }
    }
}
