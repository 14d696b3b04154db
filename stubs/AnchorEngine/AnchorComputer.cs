// Stand-in for the native anchor calculation engine behind torderel.Model.ExternalComputer.AnchorComputer
// (the AC_* session API; the engine itself is not in the repository). A managed replacement compiled into
// the anchor module, computing on the DATA xml that BuildingGeometry writes:
//   basic wind velocity v_b = WIND_SPEED when above 0, else by wind area I-IV (22.5, 25, 27.5, 30 m/s);
//   q_b = 1/2 * 1.25 kg/m3 * v_b^2; peak pressure q_p(z) = [1 + 7 I_v(z)] * c_r(z)^2 * q_b with
//   c_r = 0.19 (z0/0.05)^0.07 ln(z/z0), I_v = 1/ln(z/z0), z0/z_min by terrain category 0-IV, z = the polygon's
//   top above the terrain level (TERRAIN_DISTANCE), at least z_min;
//   WINDLOAD = suction (c_pe -1.2), WINDLOAD_PUSH = pressure (c_pe +0.8), kN/m2;
//   "EN": ANCHOR_DENSITY = ceil(1.5 * suction / R), R = min(Nrk / 2.0, R_panel for pattern P else R_joint), >= 4.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using torderel.Model.Entity;

namespace torderel.Model.ExternalComputer
{
    public static class AnchorComputer
    {
        public enum AC_ErrorCodes
        {
            ERR_SUCCESS = 0,
            ERR_EMPTY_INPUT_GEOMETRY = -1,
            ERR_INVALID_INSULATION_TYPE = -2,
            ERR_INVALID_WIND_CAT_TYPE = -3,
            ERR_INVALID_MONTAGE_TYPE = -4,
            ERR_INVALID_UNDERLAY_TYPE = -5,
            ERR_INVALID_TERRAIN_TYPE = -6,
            ERR_INVALID_IN_SITU_FORCE = -7,
            ERR_INVALID_SANDWICH_DEF_ID = -8,
            ERR_WIND_CAT_5 = -10,
            ERR_ALGORITHM_NOT_APPLICABLE = -11,
            ERR_INVALID_STRING_INPUT = -30,
            ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH = -33,
            ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH = -34,
            ERR_CANNOT_GENERATE = -40,
        }

        private const double AIR_DENSITY = 1.25;
        private const double CPE_SUCTION = 1.2;
        private const double CPE_PRESSURE = 0.8;
        private const double GAMMA_ANCHOR = 2.0;
        private const double GAMMA_LOAD = 1.5;
        private const int MIN_ANCHORS = 4;
        private const double MAX_HEIGHT = 38.0;
        private const int PATTERN_P = 2;
        private static readonly double[] WIND_AREA_SPEEDS = { 22.5, 25.0, 27.5, 30.0 };
        private static readonly double[] TERRAIN_Z0 = { 0.003, 0.01, 0.05, 0.3, 1.0 };
        private static readonly double[] TERRAIN_ZMIN = { 1, 1, 2, 5, 10 };
        private static readonly string[] STANDARDS = { "CSN", "CSN EN", "ONORM", "ONORM EN", "EN" };

        private static string language = "en";
        private static string region = "";
        private static string standard = "EN";
        private static bool reportEnabled;

        /// <summary>
        /// Opens a session with the default settings. The engine keeps no files, so both paths may be null.
        /// </summary>
        public static int AC_Init(string dataPath, string logPath)
        {
            language = "en";
            region = "";
            standard = "EN";
            reportEnabled = false;
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        public static int AC_SetLanguage(string lang)
        {
            language = lang ?? "en";
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        public static int AC_SetRegion(string regionCode)
        {
            region = regionCode ?? "";
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        /// <summary>
        /// CSN, CSN EN, ONORM, ONORM EN or EN; null keeps EN.
        /// </summary>
        public static int AC_SetStandardByCode(string code)
        {
            if (code != null && !STANDARDS.Contains(code))
            {
                return (int)AC_ErrorCodes.ERR_INVALID_STRING_INPUT;
            }
            standard = code ?? "EN";
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        /// <summary>
        /// The detail level is not used: the report is always the full one.
        /// </summary>
        public static int AC_SetComputationReportEnabled(bool enabled, int detailLevel)
        {
            reportEnabled = enabled;
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        public static void AC_Cleanup()
        {
            reportEnabled = false;
        }

        /// <summary>
        /// Computes the DATA xml (UTF-8 bytes, no terminator needed) and appends the result xml to
        /// output when it fits in outputCapacity. The report (when enabled) or the error text goes to
        /// report as UTF-8 with a terminating zero.
        /// </summary>
        public static int AC_Compute(byte[] xmlData, StringBuilder output, uint outputCapacity, byte[] report, uint reportLength)
        {
            StringBuilder text = new StringBuilder();
            AC_ErrorCodes code;
            AnchorData data = null;
            try
            {
                data = WriteToXml.DeserializeFromString<AnchorData>(Encoding.UTF8.GetString(xmlData).TrimStart('\uFEFF'));
                code = Compute(data, text);
            }
            catch (InvalidOperationException)
            {
                code = AC_ErrorCodes.ERR_INVALID_STRING_INPUT;
            }
            if (code != AC_ErrorCodes.ERR_SUCCESS)
            {
                WriteReport(code.ToString(), report, reportLength);
                return (int)code;
            }

            string result = WriteToXml.SerializeToString(data);
            if (result.Length > outputCapacity)
            {
                return (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_BUFFER_LENGTH;
            }
            if (reportEnabled && !WriteReport(text.ToString(), report, reportLength))
            {
                return (int)AC_ErrorCodes.ERR_INSUFFICIENT_OUTPUT_REPORT_BUFFER_LENGTH;
            }
            output.Append(result);
            return (int)AC_ErrorCodes.ERR_SUCCESS;
        }

        private static bool WriteReport(string text, byte[] report, uint reportLength)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            uint room = Math.Min(reportLength, report == null ? 0u : (uint)report.Length);
            if (bytes.Length + 1 > room)
            {
                return false;
            }
            Array.Copy(bytes, report, bytes.Length);
            report[bytes.Length] = 0;
            return true;
        }

        private static AC_ErrorCodes Compute(AnchorData data, StringBuilder report)
        {
            bool anchors = data.ComputationType == "EN";
            if (!anchors && data.ComputationType != "WINDLOAD")
            {
                return AC_ErrorCodes.ERR_INVALID_STRING_INPUT;
            }
            List<Polygon> polygons = data.Geometry?.Polygons ?? new List<Polygon>();
            if (polygons.Count == 0 || polygons.Any(p => !p.Polylines.SelectMany(x => x).Any()))
            {
                return AC_ErrorCodes.ERR_EMPTY_INPUT_GEOMETRY;
            }

            double vb;
            if (data.WindSpeed > 0)
            {
                vb = data.WindSpeed;
            }
            else if (data.WindCategory == WIND_AREA_SPEEDS.Length)
            {
                return AC_ErrorCodes.ERR_WIND_CAT_5;
            }
            else if (data.WindCategory < 0 || data.WindCategory > WIND_AREA_SPEEDS.Length)
            {
                return AC_ErrorCodes.ERR_INVALID_WIND_CAT_TYPE;
            }
            else
            {
                vb = WIND_AREA_SPEEDS[data.WindCategory];
            }
            if (data.TerrainCategory < 0 || data.TerrainCategory >= TERRAIN_Z0.Length)
            {
                return AC_ErrorCodes.ERR_INVALID_TERRAIN_TYPE;
            }
            double z0 = TERRAIN_Z0[data.TerrainCategory];
            double zmin = TERRAIN_ZMIN[data.TerrainCategory];
            double qb = 0.5 * AIR_DENSITY * vb * vb;
            double height = polygons.Max(p => Top(p)) - data.TerrainDistance;
            if (anchors && height > MAX_HEIGHT)
            {
                return AC_ErrorCodes.ERR_ALGORITHM_NOT_APPLICABLE;
            }

            CultureInfo c = CultureInfo.InvariantCulture;
            report.AppendLine(string.Format(c, "Anchor calculation report ({0}, standard {1}, region {2}, language {3})", data.ComputationType, standard, region, language));
            report.AppendLine(string.Format(c, "Basic wind velocity v_b = {0:0.0##} m/s, q_b = 0.5 * {1} * v_b^2 = {2:0.0} Pa", vb, AIR_DENSITY, qb));
            report.AppendLine(string.Format(c, "Terrain category {0}: z0 = {1} m, z_min = {2} m; terrain level {3:0.###} m; building height {4:0.###} m", data.TerrainCategory, z0, zmin, data.TerrainDistance, height));

            foreach (Polygon polygon in polygons)
            {
                double z = Math.Max(Top(polygon) - data.TerrainDistance, zmin);
                double lnz = Math.Log(z / z0);
                double cr = 0.19 * Math.Pow(z0 / 0.05, 0.07) * lnz;
                double iv = 1 / lnz;
                double qp = (1 + 7 * iv) * cr * cr * qb / 1000;
                polygon.WindLoad = CPE_SUCTION * qp;
                polygon.WindLoadPush = CPE_PRESSURE * qp;
                report.AppendLine(string.Format(c, "Polygon {0}: z = {1:0.###} m, c_r = {2:0.####}, I_v = {3:0.####}, q_p = {4:0.####} kN/m2, suction {5:0.###} kN/m2, pressure {6:0.###} kN/m2",
                    polygon.Id, z, cr, iv, qp, polygon.WindLoad, polygon.WindLoadPush));
                if (!anchors)
                {
                    continue;
                }

                SandwichDefinition definition = data.SandwichDefinitions?.FirstOrDefault(d => d.Id == polygon.SandwichDefinitionId);
                if (definition == null)
                {
                    return AC_ErrorCodes.ERR_INVALID_SANDWICH_DEF_ID;
                }
                if (definition.Nrk <= 0)
                {
                    return AC_ErrorCodes.ERR_INVALID_IN_SITU_FORCE;
                }
                double rPattern = definition.AnchorSchema == PATTERN_P ? definition.Rpanel : definition.Rjoint;
                // A resistance the build-up does not give (0) does not limit R.
                double r = rPattern > 0 ? Math.Min(definition.Nrk / GAMMA_ANCHOR, rPattern) : definition.Nrk / GAMMA_ANCHOR;
                polygon.AnchorDensity = Math.Max(MIN_ANCHORS, (int)Math.Ceiling(GAMMA_LOAD * polygon.WindLoad / r - 1e-9));
                report.AppendLine(string.Format(c, "  {0} / {1}: N_Rk = {2} kN, R = min(N_Rk / {3}, {4} = {5}) = {6:0.###} kN, n = ceil({7} * {8:0.###} / {6:0.###}) = {9} pcs/m2",
                    definition.Name, definition.AnchorName, definition.Nrk, GAMMA_ANCHOR, definition.AnchorSchema == PATTERN_P ? "R_panel" : "R_joint", rPattern, r, GAMMA_LOAD, polygon.WindLoad, polygon.AnchorDensity));
            }
            return AC_ErrorCodes.ERR_SUCCESS;
        }

        /// <summary>
        /// Highest point of the polygon (m).
        /// </summary>
        private static double Top(Polygon polygon)
        {
            return polygon.Polylines.SelectMany(x => x).Max(p => p.Z);
        }
    }
}
