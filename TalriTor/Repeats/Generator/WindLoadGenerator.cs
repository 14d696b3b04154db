/*
 * Finds walls and face walls whose wall type stores this tool's user data with a wind_load flag of
 * "1". It sends their face geometry and the site conditions to the external anchor computer, then
 * places the computed load objects back into the model. HandleWindLoad only queues Generate onto
 * the Revit event queue, so Generate runs later in Revit's API context and reports its outcome
 * through the HTTP callback rather than a return value. Generate builds an XML description through
 * BuildingGeometry, Compute runs the native calculation on it, and CheckResult turns a failing
 * return code into an exception that Generate reports.
 */
namespace TalriTor.Generator
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Windows.Forms;
    using Autodesk.Revit.DB;
    using torderel.Model;
    using torderel.Model.ExternalComputer;
    using torderel.Model.Revit;
    using torderel.View;
    using TalriTor.Common;
    using MelroBex.Handlers;
    using MelroBex.UserData;
    using Newtonsoft.Json.Linq;
    using Autodesk.Revit.UI;
    using static torderel.Model.ExternalComputer.AnchorComputer;

    public class WindLoadGenerator : IWindLoadHandler
    {
        /// <summary>
        /// Passed as the computation type to BuildingGeometry.SetConditions for every run.
        /// </summary>
        private const string COMPUTATION_TYPE = "WINDLOAD";

        public void Generate(UIApplication app, JObject parameters, HTTPRequestCallback callback)
        {
            // Missing doc or parameters
            if ((parameters == null) || (app.ActiveUIDocument == null) || (app.ActiveUIDocument.Document == null))
            {
                // Every outcome, including this early exit, goes through callback.Completed, since
                // the caller gets no return value.
                callback.Completed(HttpStatusCode.InternalServerError, "Missing active document", "");
                return;
            }
            Document doc = app.ActiveUIDocument.Document;

            // Wall to be modified
            IEnumerable<HostObject> wallElems = new FilteredElementCollector(doc).OfClass(typeof(Wall)).Cast<Wall>()
                .Where(w => w.WallType.GetEntitySchemaGuids().Contains(torderel.Model.Revit.UserDataStorage.SchemaGuid))
                .Cast<HostObject>().ToList();
            // Keeps only walls whose type's stored user data has wind_load equal to "1"; a missing
            // property yields the "" default and the wall is skipped.
            List<HostObject> walls = new List<HostObject>();
            torderel.Model.Revit.UserDataStorage userDataStorage = new torderel.Model.Revit.UserDataStorage(doc);
            foreach (HostObject w in wallElems)
            {
                WallType type = doc.GetElement(w.GetTypeId()) as WallType;
                string data = userDataStorage.ReadData(type);
                using (SolveriaUserData helper = new SolveriaUserData(data))
                {
                    if (helper.GetProperties().GetUniquePropertyValueOrDefault("wind_load", "") == "1")
                    {
                        walls.Add(w);
                    }
                }
            }

            // Faces
            IEnumerable<HostObject> faceWallElems = new FilteredElementCollector(doc).OfClass(typeof(FaceWall)).Cast<FaceWall>();
            // Face walls are not filtered by schema in the query, so the type is checked here; a
            // type that is not a WallType casts to null and is skipped.
            foreach (HostObject w in faceWallElems)
            {
                WallType type = doc.GetElement(w.GetTypeId()) as WallType;
                if ((type != null) && type.GetEntitySchemaGuids().Contains(torderel.Model.Revit.UserDataStorage.SchemaGuid))
                {
                    string data = userDataStorage.ReadData(type);
                    using (SolveriaUserData helper = new SolveriaUserData(data))
                    {
                        if (helper.GetProperties().GetUniquePropertyValueOrDefault("wind_load", "") == "1")
                        {
                            walls.Add(w);
                        }
                    }
                }
            }

            // An empty result is not treated as an error: the caller gets 200 with an explanatory
            // message, and no progress window is created.
            if (walls.Count < 1)
            {
                callback.Completed(HttpStatusCode.OK, "There is no wall to apply wind load polygons.", "");
                return;
            }
            // Created before the try so the finally block can close it whether generation succeeds
            // or throws.
            ProgressWindow progress = new ProgressWindow(App.lang);
            try
            {
                // The steps below run as one pipeline on the same geometry object: load faces, set
                // conditions, export XML, compute, read the result back, then place objects.
                BuildingGeometry geometry = new BuildingGeometry(doc, app.Application, false);
                geometry.SetTemplateFamilyPath(TalriTor.Common.Settings.Instance.LoadFamilyTemplate);
                geometry.LoadFaces(walls);
                
                // Each optional parameter falls back to a default when absent: the standard to
                // null, the numeric site values to 0 and the terrain category to 1.
                string standard = null;
                if (parameters.ContainsKey("STANDARD")) standard = parameters["STANDARD"].ToString();

                double area = 0;
                // Values are parsed with the invariant culture, so a WIND_AREA of "12.5" reads as
                // 12.5 even on a system whose locale uses a decimal comma.
                if (parameters.ContainsKey("WIND_AREA")) area = Convert.ToDouble(parameters["WIND_AREA"], CultureInfo.InvariantCulture);
                
                double altitude = 0;
                if (parameters.ContainsKey("PLACE_ALTITUDE")) altitude = Convert.ToDouble(parameters["PLACE_ALTITUDE"], CultureInfo.InvariantCulture);
                
                double coast = 0;
                if (parameters.ContainsKey("SITE_COAST")) coast = Convert.ToDouble(parameters["SITE_COAST"], CultureInfo.InvariantCulture);
                
                double dist = 0;
                if (parameters.ContainsKey("INSIDE_TERRAIN_DISTANCE")) dist = Convert.ToDouble(parameters["INSIDE_TERRAIN_DISTANCE"], CultureInfo.InvariantCulture);
                
                int category = 1;
                if (parameters.ContainsKey("TERRAIN_CATEGORY")) category = Convert.ToInt32(parameters["TERRAIN_CATEGORY"], CultureInfo.InvariantCulture);
                
                // The two literal zero arguments are the same for every run; only the request
                // values above vary.
                geometry.SetConditions(COMPUTATION_TYPE, 0, category, dist, area, altitude, coast, 0);
                
                string data = geometry.GetXmlString();
                
                // Compute blocks until the native calculation returns and throws on any
                // non-success code, so nothing is placed in the model when the calculation fails.
                string backData = Compute(data, standard);
                geometry.SetDataFromXmlString(backData);
                geometry.CreateAndPlaceEticsObjects(progress, "Wind load generation is completed.");
                callback.Completed(HttpStatusCode.OK, "Wind load generation is completed.", "");
            }
            catch (Exception exc)
            {
                // A failure is shown in a message box and also returned to the caller as a 500
                // with the exception text; the callback fires only after the box is dismissed.
                MessageBox.Show(exc.Message);
                callback.Completed(HttpStatusCode.InternalServerError, exc.Message, "");
            }
            finally
            {
                if (progress != null) {
                    progress.Close();
                }
            }
        }

        /// <summary>
        /// Runs one calculation session on the external anchor computer: initialize, set language
        /// "cs" and region "CZ", select the requested standard, disable the report, compute, then
        /// clean up.
        /// </summary>
        private string Compute(string xmlData, string standard)
        {
            AC_Init(null, null);
            AC_SetLanguage("cs");
            AC_SetRegion("CZ");
            AC_SetStandardByCode(standard);
            AC_SetComputationReportEnabled(false, -1);
            // The output buffer's capacity is five times the input length, so 2,000 input
            // characters give room for 10,000 output characters.
            StringBuilder strOutXMLString = new StringBuilder(xmlData.Length * 5);
            byte[] report = new byte[1000];
            byte[] data = Encoding.UTF8.GetBytes(xmlData);
            int result = AC_Compute(data, strOutXMLString, (uint)strOutXMLString.Capacity, report, (uint)report.Length);
            // Cleanup runs before the result is checked, so a failing return code still ends the
            // session before CheckResult throws.
            AC_Cleanup();
            CheckResult(result);
            return strOutXMLString.ToString();
        }

        /// <summary>
        /// Maps a non-success code from AC_Compute to its error name and throws it as an Exception;
        /// codes not listed keep the generic "ERROR" text.
        /// </summary>
        protected void CheckResult(int result)
        {
            if (result != (int)AC_ErrorCodes.ERR_SUCCESS)
            {
                string resultString = "ERROR";
                switch (result)
                {
                    case (int)AC_ErrorCodes.ERR_EMPTY_INPUT_GEOMETRY:
                        resultString = "ERR_EMPTY_INPUT_GEOMETRY";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_INSULATION_TYPE:
                        resultString = "ERR_INVALID_INSULATION_TYPE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_WIND_CAT_TYPE:
                        resultString = "ERR_INVALID_WIND_CAT_TYPE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_MONTAGE_TYPE:
                        resultString = "ERR_INVALID_MONTAGE_TYPE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_UNDERLAY_TYPE:
                        resultString = "ERR_INVALID_UNDERLAY_TYPE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_TERRAIN_TYPE:
                        resultString = "ERR_INVALID_TERRAIN_TYPE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_IN_SITU_FORCE:
                        resultString = "ERR_INVALID_IN_SITU_FORCE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_SANDWICH_DEF_ID:
                        resultString = "ERR_INVALID_SANDWICH_DEF_ID";
                        break;
                    case (int)AC_ErrorCodes.ERR_INVALID_STRING_INPUT:
                        resultString = "ERR_INVALID_STRING_INPUT";
                        break;
                    case (int)AC_ErrorCodes.ERR_WIND_CAT_5:
                        resultString = "ERR_WIND_CAT_5";
                        break;
                    case (int)AC_ErrorCodes.ERR_ALGORITHM_NOT_APPLICABLE:
                        // The only case that gives the user a readable sentence instead of the
                        // code name.
                        resultString = "Není možno stanovit počet kotev zjednodušeným výpočetem, protože budova je vyšší než 38 m.";
                        break;
                    case (int)AC_ErrorCodes.ERR_CANNOT_GENERATE:
                        resultString = "ERR_CANNOT_GENERATE";
                        break;
                    case (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH:
                        resultString = "ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH";
                        break;
                    case (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH:
                        resultString = "ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH";
                        break;
                    default:
                        break;
                }
                // Generate catches this exception and reports its message both in a message box
                // and in the 500 callback.
                throw new Exception(resultString);
            }
        }

        /// <summary>
        /// Returns right after queueing; Generate then runs inside Revit's external event handler,
        /// where the document API may be used.
        /// </summary>
        public void HandleWindLoad(JObject parameters, HTTPRequestCallback callback)
        {
            RevitEvent.Raise((app) => Generate(app, parameters, callback));
        }
    }
}
