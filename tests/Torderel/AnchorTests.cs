/*
 * Sends a four-wall, one-window project described in JSON through BuildingGeometry into the
 * engine's XML and back, and checks wind loads and anchor densities against worked numbers.
 * Building makes the Document and Sandwich makes the anchor definition. Geometry loads faces,
 * sandwich definitions and site conditions in that order. Compute passes GetXmlString to
 * ComputeAnchors and reads the answer back into the same geometry object. Further tests cover how
 * the user's N_Rk reaches the input, which conditions and inputs the engine refuses with which
 * message, and on which element UserDataStorage keeps its XML.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Text;
using Autodesk.Revit.DB;
using torderel.Model.Entity;
using torderel.Model.ExternalComputer;
using torderel.Model.Revit;
using torderel.Model.Revit.UserData;
using torderel.ViewModel;
using Xunit;

namespace Tests.Torderel
{
    /// <summary>
    /// The anchor module's computation path: walls of a stand-in project through BuildingGeometry to the
    /// engine's DATA xml, the engine's rules through AnchorCalculationViewModel, and the user data store.
    /// </summary>
    public class AnchorTests
    {
        /// <summary>
        /// Metres per foot; the project JSON takes feet, so metre values are divided by this, e.g.
        /// 8 m becomes about 26.247 ft.
        /// </summary>
        private const double FT = 0.3048;
        /// <summary>
        /// One Application shared by Building and Geometry, so the Document and the
        /// BuildingGeometry built on it use the same instance.
        /// </summary>
        private readonly Autodesk.Revit.ApplicationServices.Application app = new Autodesk.Revit.ApplicationServices.Application();

        /// <summary>A 10 m x 8 m building of four walls drawn clockwise (exterior outside), one window in the 10 m wall at y = 8.</summary>
        private Document Building(double heightM)
        {
            // Formats a metre point as a bracketed feet triple, using the invariant culture so the
            // decimal separator is always a dot in the JSON.
            Func<double, double, double, string> p = (x, y, z) => string.Format(CultureInfo.InvariantCulture, "[{0},{1},{2}]", x / FT, y / FT, z / FT);
            // Wall i runs from corner i to corner (i + 1) % 4, so ids 10..13 are (0,0)-(0,8),
            // (0,8)-(10,8), (10,8)-(10,0) and (10,0)-(0,0). Wall 11 is the 10 m wall at y = 8.
            double[][] c = { new[] { 0d, 0 }, new[] { 0d, 8 }, new[] { 10d, 8 }, new[] { 10d, 0 } };
            var walls = Enumerable.Range(0, 4).Select(i => string.Format(CultureInfo.InvariantCulture,
                "{{\"class\":\"Wall\",\"id\":{0},\"type\":5,\"level\":1,\"line\":[{1},{2}],\"params\":{{\"WALL_USER_HEIGHT_PARAM\":{3}}}}}",
                10 + i, p(c[i][0], c[i][1], 0), p(c[(i + 1) % 4][0], c[(i + 1) % 4][1], 0), heightM / FT));
            // The type width 0.984252 ft is 0.3 m, which puts the exterior face of wall 10 at x =
            // -0.15 in the first test; the opening hosted by wall 11 spans (2,8,0.9) to
            // (3.5,8,2.4), a 1.5 m by 1.5 m window.
            string json = "{\"kind\":\"project\",\"elements\":[{\"class\":\"Level\",\"id\":1,\"elevation\":0.0},"
                + "{\"class\":\"WallType\",\"id\":5,\"name\":\"ETICS 200\",\"width\":0.984252},"
                + string.Join(",", walls)
                + ",{\"class\":\"Opening\",\"id\":20,\"host\":11,\"points\":[" + p(2, 8, 0.9) + "," + p(3.5, 8, 2.4) + "]}]}";
            return Autodesk.Revit.Model.StandInFile.Parse(app, json);
        }

        /// <summary>
        /// With the defaults (schema 0, N_Rk 0.6, R_panel 0.25, R_joint 0.2) the first test expects
        /// 8 anchors per m²; nrkUser 0 leaves the in-situ force in use.
        /// </summary>
        private static SandwichAnchorViewModel Sandwich(int schema = 0, double nrk = 0.6, double rpanel = 0.25, double rjoint = 0.2, double nrkUser = 0)
        {
            var anchor = new Anchor { Name = "Anchor 8/60", Montage = "surface", InSituForce = nrk, Rpanel = rpanel, Rjoint = rjoint, Schema = schema };
            // Id 5 is the value the first test later finds as SandwichDefinitionId on every
            // computed face.
            var sandwich = new SandwichAnchorViewModel { Id = 5, SandwichName = "ETICS 200", Insulation = "EPS", Substrate = "A", Anchors = new List<Anchor> { anchor } };
            sandwich.NrkUser = nrkUser;
            sandwich.SelectedAnchor = anchor;
            return sandwich;
        }

        /// <summary>Input xml of the building as the window's Generate makes it.</summary>
        private BuildingGeometry Geometry(double heightM, int windIndex, int terrainIndex, double terrainMm, SandwichAnchorViewModel sandwich = null)
        {
            Document doc = Building(heightM);
            var geometry = new BuildingGeometry(doc, app, true);
            geometry.LoadFaces(new FilteredElementCollector(doc).OfClass(typeof(Wall)).ToList());
            geometry.LoadSandwichDefinitions(new ObservableCollection<SandwichAnchorViewModel> { sandwich ?? Sandwich() });
            // Tests give the terrain offset in millimetres and it is passed on in metres, so -4000
            // becomes -4.0.
            geometry.SetConditions("EN", windIndex, terrainIndex, terrainMm / 1000, 0, 0, 0, 0);
            return geometry;
        }

        private static AnchorData Compute(BuildingGeometry geometry, string standard = "CSN EN")
        {
            // The engine's answer is read back into the same geometry, so its AnchorData holds the
            // computed values afterwards.
            geometry.SetDataFromXmlString(new AnchorCalculationViewModel().ComputeAnchors(geometry.GetXmlString(), standard));
            return geometry.AnchorData;
        }

        [Fact]
        public void BuildingGoesThroughGeometryAndEngineToAnchorsPerSquareMetre()
        {
            // 6 m walls, wind area II (25 m/s), terrain category II (z0 0.05 m): z = 6 m,
            // c_r = 0.19 ln(120) = 0.9096, I_v = 1/ln(120), q_b = 390.6 Pa, q_p = 0.7958 kN/m2.
            BuildingGeometry geometry = Geometry(6, 1, 2, 0);
            // Before Compute the faces come from LoadFaces alone, numbered 1..4 in wall order.
            List<Polygon> faces = geometry.AnchorData.Geometry.Polygons;
            Assert.Equal(4, faces.Count);
            Assert.Equal(new[] { 1, 2, 3, 4 }, faces.Select(x => x.Id));
            // Only wall 11 hosts an opening, so exactly one face has a second polyline, and that
            // polyline is the hole.
            Polygon windowWall = faces.Single(x => x.Polylines.Count == 2);
            Assert.IsType<Hole>(windowWall.Polylines[1]);
            Assert.True(windowWall.Normal.Y > 0, "exterior face of the wall at y = 8 m faces +Y");
            Assert.All(faces[0].Polylines[0], x => Assert.Equal(-0.15, x.X, 6));

            AnchorData result = Compute(geometry);
            Assert.Equal(4, result.Geometry.Polygons.Count);
            Polygon first = result.Geometry.Polygons[0];
            Assert.Equal(5, first.SandwichDefinitionId);
            // 1.2 * 0.7958 = 0.955 kN/m² suction and 0.8 * 0.7958 = 0.637 kN/m² push; 0.955 is the
            // load used in the density worked below.
            Assert.Equal(1.2 * 0.7958, first.WindLoad, 3);
            Assert.Equal(0.8 * 0.7958, first.WindLoadPush, 3);
            // R = min(0.6 / 2, R_joint 0.2) = 0.2 kN; 1.5 * 0.955 / 0.2 = 7.16 -> 8
            Assert.All(result.Geometry.Polygons, x => Assert.Equal(8, x.AnchorDensity));
        }

        [Theory]
        [InlineData(0, 0.6, 0.25, 0.2, 8)]   // T: R_joint 0.2 limits
        [InlineData(2, 0.6, 0.25, 0.2, 6)]   // P: R_panel 0.25 limits, 1.5 * 0.955 / 0.25 = 5.7
        [InlineData(2, 0.3, 0.25, 0.2, 10)]  // P: N_Rk / 2 = 0.15 limits
        [InlineData(1, 2.0, 2.0, 2.0, 4)]    // at least 4 per m2
        public void AnchorDensityTakesTheWeakestResistanceOfThePattern(int schema, double nrk, double rpanel, double rjoint, int expected)
        {
            // Density = 1.5 * 0.955 / R rounded up, with R the smallest of the resistances the
            // schema brings in. Example: schema 1 with all values 2.0 gives 1.43, which is raised
            // to the floor of 4.
            AnchorData result = Compute(Geometry(6, 1, 2, 0, Sandwich(schema, nrk, rpanel, rjoint)));
            Assert.All(result.Geometry.Polygons, x => Assert.Equal(expected, x.AnchorDensity));
        }

        [Fact]
        public void ReducedNrkOfTheUserReachesTheEngine()
        {
            // N_Rk 0.3 halves to 0.15, below R_panel 0.25, so 1.5 * 0.955 / 0.15 = 9.55 and the
            // density rounds up to 10.
            BuildingGeometry geometry = Geometry(6, 1, 2, 0, Sandwich(2, 0.6, 0.25, 0.2, nrkUser: 0.3));
            // The user's value replaces the in-situ force as soon as the input is generated,
            // before any engine call.
            Assert.Equal(0.3, geometry.AnchorData.SandwichDefinitions[0].Nrk);
            Assert.All(Compute(geometry).Geometry.Polygons, x => Assert.Equal(10, x.AnchorDensity));
        }

        [Fact]
        public void NrkOfTheUserIsTakenOnlyWhenPositiveAndBelowTheInSituForce()
        {
            SandwichAnchorViewModel sandwich = Sandwich();
            sandwich.NrkUser = 0.3;
            // The later value replaces the earlier one; 0.5 is positive and below the in-situ 0.6,
            // so it is taken.
            sandwich.NrkUser = 0.5;
            Assert.Equal(0.5, Geometry(6, 1, 2, 0, sandwich).AnchorData.SandwichDefinitions[0].Nrk);
            // A negative value is refused and the in-situ force 0.6 is used again.
            sandwich.NrkUser = -0.3;
            Assert.Equal(0.6, Geometry(6, 1, 2, 0, sandwich).AnchorData.SandwichDefinitions[0].Nrk);
        }

        [Theory]
        [InlineData(6, 3, 4, 0, 30.0, 10)]       // category IV: z = 6 m is below z_min 10 m
        [InlineData(6, 0, 0, -4000, 22.5, 10)]   // terrain 4 m below zero: z = 10 m
        public void PeakPressureFollowsWindAreaTerrainAndHeight(double heightM, int windIndex, int terrain, double terrainMm, double vb, double z)
        {
            // z0 by terrain index 0..4. First row: ln(10 / 1.0) = 2.303, c_r = 0.19 * 20^0.07 *
            // 2.303 = 0.540, and q_p = 4.04 * 0.291 * 0.5625 ≈ 0.662 kN/m².
            double[] z0 = { 0.003, 0.01, 0.05, 0.3, 1.0 };
            double ln = Math.Log(z / z0[terrain]);
            double cr = 0.19 * Math.Pow(z0[terrain] / 0.05, 0.07) * ln;
            double qp = (1 + 7 / ln) * cr * cr * 0.5 * 1.25 * vb * vb / 1000;
            // The test takes z from its data, while the engine has to reach the same z from wall
            // height, terrain offset and z_min.
            AnchorData result = Compute(Geometry(heightM, windIndex, terrain, terrainMm));
            Assert.All(result.Geometry.Polygons, x => Assert.Equal(1.2 * qp, x.WindLoad, 6));
        }

        [Theory]
        [InlineData(6, 4, 2, 0, "V. větrovou oblast")]                       // wind area V
        [InlineData(6, 1, 2, -34000, "vyšší než 38 m")]                      // top 40 m above the terrain
        [InlineData(6, 5, 2, 0, "ERR_INVALID_WIND_CAT_TYPE")]
        [InlineData(6, 1, 5, 0, "ERR_INVALID_TERRAIN_TYPE")]
        public void ConditionsOutsideTheSimplifiedMethodAreRefused(double heightM, int windIndex, int terrain, double terrainMm, string message)
        {
            // Engine refusals surface as a plain Exception whose message carries the engine's
            // text.
            var e = Assert.Throws<Exception>(() => Compute(Geometry(heightM, windIndex, terrain, terrainMm)));
            Assert.Contains(message, e.Message);
        }

        [Fact]
        public void BadInputGivesTheEngineErrors()
        {
            var calc = new AnchorCalculationViewModel();
            // Assert.Throws requires exactly Exception, not a subclass, and this helper returns
            // that exception's message.
            Func<Action, string> error = a => Assert.Throws<Exception>(a).Message;

            // N_Rk 0 with no user value leaves Nrk at 0 in the input.
            BuildingGeometry noNrk = Geometry(6, 1, 2, 0, Sandwich(nrk: 0));
            Assert.Equal("ERR_INVALID_IN_SITU_FORCE", error(() => calc.ComputeAnchors(noNrk.GetXmlString(), "EN")));

            BuildingGeometry unknown = Geometry(6, 1, 2, 0);
            // Only the definition's id is changed after generation, so nothing else in the input
            // differs.
            unknown.AnchorData.SandwichDefinitions[0].Id = 99;
            Assert.Equal("ERR_INVALID_SANDWICH_DEF_ID", error(() => calc.ComputeAnchors(unknown.GetXmlString(), "EN")));

            BuildingGeometry empty = Geometry(6, 1, 2, 0);
            // The faces are removed from the input, so the XML carries no polygons.
            empty.AnchorData.Geometry.Polygons.Clear();
            Assert.Equal("ERR_EMPTY_INPUT_GEOMETRY", error(() => calc.ComputeAnchors(empty.GetXmlString(), "EN")));

            // Truncated XML that cannot be parsed.
            Assert.Equal("ERR_INVALID_STRING_INPUT", error(() => calc.ComputeAnchors("<DATA><GEOMETRY>", "EN")));
        }

        /// <summary>ETICS user data is stored on the element it is written to, and read back from there only.</summary>
        [Fact]
        public void UserDataIsStoredOnTheElementItself()
        {
            Document doc = Building(3);
            // Id 5 is the wall type, not a wall.
            Element type = doc.GetElement(new ElementId(5));
            var storage = new UserDataStorage(doc);
            Assert.Null(storage.ReadData(type));
            storage.WriteData(type, "<UserData><Etics><SelectedAnchor>0</SelectedAnchor></Etics></UserData>");
            Assert.Contains(UserDataStorage.SchemaGuid, type.GetEntitySchemaGuids());
            // A fresh UserDataStorage still reads the XML back, so the data lives on the element
            // and not in the storage object.
            Assert.Equal(0, SolveRiaUserData.FromString(new UserDataStorage(doc).ReadData(type)).Etics.SelectedAnchor);
            // Wall 10 was never written to and reads back null.
            Assert.Null(storage.ReadData(doc.GetElement(new ElementId(10))));
        }
    }
}
