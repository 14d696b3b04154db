/*
 * Starts the add-in once for the whole class, opens a copy of house.rvt and sends HTTP requests to
 * the add-in's local server, checking the JSON answers against known values in that model.
 * RequestsFixture does the start-up and the clean-up and holds the port, the document and the Call
 * and Get helpers. The tests share that one document and one config.ini, so the tests that change
 * attributes, project settings or the language write the old values back at the end. The wind-load
 * test calls the geometry and generator steps directly, and reaches Compute by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Newtonsoft.Json.Linq;
using TalriTor;
using TalriTor.Addon;
using TalriTor.Common;
using Xunit;

namespace Tests.TalriTor
{
    /// <summary>
    /// The add-in's server (RevitAddon) over stubs/RevitAPI/Examples/house.rvt: every request waits on a
    /// worker thread while its handler runs through RevitEvent on the stand-in's external-event thread.
    /// </summary>
    public class RequestsFixture : IDisposable
    {
        /// <summary>
        /// The UIApplication built over the session after start-up; the wind-load test takes its
        /// Application.
        /// </summary>
        public readonly UIApplication App;
        public readonly Document Doc;
        public readonly UIControlledApplication Controlled;
        public readonly IExternalApplication AddIn;
        /// <summary>
        /// config.ini sits in the add-in's assembly folder; the fixture and the ribbon test rewrite
        /// it, and Dispose puts back what was there before.
        /// </summary>
        public readonly string ConfigIni = global::TalriTor.Common.Settings.Instance.CurrentAssemblyDir + "config.ini";
        /// <summary>
        /// The port that the RevitAddon server listens on, read from the add-in after OnStartup.
        /// </summary>
        private readonly int port;
        /// <summary>
        /// Null means that no config.ini existed before, so Dispose deletes the file instead of
        /// restoring it.
        /// </summary>
        private readonly string oldConfig;
        private readonly string dir = Path.Combine(Path.GetTempPath(), "talritor-requests-" + Guid.NewGuid().ToString("N"));

        /// <summary>Starts the add-in as the Revit stand-in does and opens a copy of house.rvt.</summary>
        public RequestsFixture()
        {
            Directory.CreateDirectory(dir);
            string project = Path.Combine(dir, "house.rvt");
            // The path is relative to the test binaries' folder, three levels up; copying keeps
            // the example file unchanged by the PUT tests.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"..\..\..\stubs\RevitAPI\Examples\house.rvt"), project);
            var session = new Application();
            // Revit.ini is written only when missing, with a ProjectPath entry, so an existing
            // user file is never overwritten.
            string ini = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Autodesk", "Revit", session.VersionName, "Revit.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(ini));
            if (!File.Exists(ini))
                File.WriteAllText(ini, "[Directories]\r\nProjectPath=/tmp\r\n");
            oldConfig = File.Exists(ConfigIni) ? File.ReadAllText(ConfigIni) : null;
            File.WriteAllText(ConfigIni, "[Settings]\nLanguage=en\nbrand=Contoso\n");
            // Clearing the static ribbon tabs means OnStartup builds a fresh set, so the ribbon
            // test finds exactly one brand tab.
            Ribbon.Tabs.Clear();
            Controlled = new UIControlledApplication(session, new AddInId(Guid.NewGuid()));
            AddIn = new global::TalriTor.App();
            // The static RevitEvent instance is cleared before start-up so OnStartup makes a new
            // one; the reset and start-up happen together while holding the lock on
            // typeof(RevitEventTests).
            lock (typeof(RevitEventTests))
            {
                typeof(RevitEvent).GetField("self", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
                Assert.Equal(Result.Succeeded, AddIn.OnStartup(Controlled));
            }
            // The add-in keeps its RevitAddon server in a private field, so reflection is the only
            // way to ask it for its port.
            var addon = (RevitAddon)typeof(global::TalriTor.App).GetField("addon", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(AddIn);
            port = addon.GetPort();
            Doc = session.OpenDocumentFile(project);
            App = new UIApplication(session);
            // ExternalEvent's static Application is set so that raised events run their handlers
            // against this UIApplication.
            ExternalEvent.Application = App;
            // The status request reports this plugin record, so the status test can expect the
            // name and version 2.1.0.
            global::TalriTor.App.currentPlugin = new global::TalriTor.PluginUpdater.Plugin { Name = "TalriTor", AutodeskProduct = "Revit", AppVersion = "2.1.0" };
        }

        public JObject Call(string method, string path, string body, out HttpStatusCode code)
        {
            // Requests go to the loopback address on the add-in's port; path has no leading slash.
            var request = (HttpWebRequest)WebRequest.Create("http://127.0.0.1:" + port + "/" + path);
            request.Method = method;
            // Thirty seconds gives each handler time to run, because every request waits for its
            // external event.
            request.Timeout = 30000;
            if (body != null)
            {
                byte[] data = Encoding.UTF8.GetBytes(body);
                using (Stream s = request.GetRequestStream())
                    s.Write(data, 0, data.Length);
            }
            HttpWebResponse response;
            // An error status makes GetResponse throw; the WebException's response is used
            // instead, so tests can assert 404 and 500 codes and read their bodies.
            try { response = (HttpWebResponse)request.GetResponse(); }
            catch (WebException e) when (e.Response != null) { response = (HttpWebResponse)e.Response; }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                code = response.StatusCode;
                string text = reader.ReadToEnd();
                // Only a body starting with "{" is parsed; anything else, arrays included, is
                // wrapped as {"text": body}.
                return text.StartsWith("{") ? JObject.Parse(text) : new JObject { ["text"] = text };
            }
        }

        public JObject Get(string path)
        {
            JObject json = Call("GET", path, null, out HttpStatusCode code);
            // The message holds the path and the body, so a failing request shows what the server
            // answered.
            Assert.True(code == HttpStatusCode.OK, path + ": " + json);
            return json;
        }

        public void Dispose()
        {
            AddIn.OnShutdown(Controlled);
            // OnShutdown shuts RevitEvent down; the next start (or test) makes a new one.
            typeof(RevitEvent).GetField("self", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
            // Restoring config.ini after OnShutdown leaves the next start-up reading the user's
            // own language settings.
            if (oldConfig == null) File.Delete(ConfigIni); else File.WriteAllText(ConfigIni, oldConfig);
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// The shared collection keeps these requests out of parallel runs with the import tests, which
    /// also set the static App fields.
    /// </summary>
    [Collection("Add-in windows")]
    public class RequestsTests : IClassFixture<RequestsFixture>
    {
        private const double FT = 0.3048;
        private readonly RequestsFixture f;

        public RequestsTests(RequestsFixture fixture)
        {
            f = fixture;
        }

        /// <summary>
        /// Wall 41 in house.rvt: 10 m × 6 m gives 60 m², and the 1.5 m × 1.5 m opening takes 2.25
        /// m², leaving 57.75 m² net; volumes are 27.9 m³ gross and 26.85375 m³ net.
        /// </summary>
        [Fact]
        public void Wall_quantities_come_from_the_model_with_the_opening_only_in_the_net_area()
        {
            JObject wall = f.Get("element/wall/41?quantities=1");
            Assert.Equal(1, (int)wall["header"]["floor"]);
            Assert.Equal("10", (string)wall["attributes"]["composite"]);
            JToken q = wall["quantities"];
            // 10 m x 6 m wall, 0.465 m thick, a 1.5 m x 1.5 m opening.
            Assert.Equal(60.0, (double)q["surface"]["exterior_gross"], 3);
            Assert.Equal(60.0 - 2.25, (double)q["surface"]["exterior_net"], 3);
            Assert.Equal(60.0 * 0.465, (double)q["volume"]["gross"], 3);
            Assert.Equal((60.0 - 2.25) * 0.465, (double)q["volume"]["net"], 3);
            Assert.Equal(10.0, (double)q["length"], 3);
            Assert.Equal(6.0, (double)q["height"]["max"], 3);
            // One layer per material: EPS 0.15 m, brick 0.30 m, plaster 0.015 m over the net area.
            var layers = q["layers"].ToDictionary(l => (string)l["building_material"], l => (double)l["volume"]);
            // Keys come in the order of the wall's layers, with material 101 first; brick (100) is
            // 57.75 × 0.30 = 17.325 m³.
            Assert.Equal(new[] { "101", "100", "102" }, layers.Keys);
            Assert.Equal(57.75 * 0.30, layers["100"], 3);
            Assert.Equal(57.75, (double)q["layers"][0]["surface"], 3);
            // The opening is back after the gross area's rolled-back delete.
            Assert.NotNull(f.Doc.GetElement(new ElementId(50)));

            // Wall 43 is asked for without quantities=1, so its answer has no quantities section
            // at all.
            JObject partition = f.Get("element/wall/43");
            Assert.True((bool)partition["attributes"]["has_door"]);
            Assert.False((bool)partition["attributes"]["has_window"]);
            Assert.Null(partition["quantities"]);
        }

        [Fact]
        public void Slabs_and_roofs_answer_with_and_without_quantities()
        {
            // A slab without quantities=1 used to fail on its layers.
            JObject plain = f.Get("element/slab/70");
            Assert.Equal(1, (int)plain["header"]["floor"]);
            Assert.Null(plain["quantities"]);

            // Slab 71: 80 m² top minus a 2 m² opening gives 78 m²; the 36 m edge × 0.25 m thick
            // gives 9 m² of edge; material 103 is 78 × 0.20 = 15.6 m³.
            JToken q = f.Get("element/slab/71?quantities=1")["quantities"];
            Assert.Equal(80.0, (double)q["surface"]["top_gross"], 3);
            Assert.Equal(78.0, (double)q["surface"]["top_net"], 3);
            Assert.Equal(36.0, (double)q["perimeter"], 3);
            Assert.Equal(36.0 * 0.25, (double)q["surface"]["edge_net"], 3);
            Assert.Equal(78.0 * 0.20, q["layers"].Single(l => (string)l["building_material"] == "103")["volume"].Value<double>(), 3);

            // The type segment without an id lists every roof keyed by id; roof 81 is 20 m² × 0.40
            // m = 8 m³ net, and roof 80 is expected to carry no attributes.
            JObject roofs = f.Get("element/roof?quantities=1");
            Assert.Equal(new[] { "80", "81" }, ((JObject)roofs["elements"]).Properties().Select(p => p.Name));
            Assert.Equal(20.0 * 0.40, (double)roofs["elements"]["81"]["quantities"]["volume"]["net"], 3);
            Assert.Null(roofs["elements"]["80"]["attributes"]);
        }

        [Fact]
        public void Unknown_ids_and_types_get_the_codes_error_answers()
        {
            HttpStatusCode code;
            // Element 70 exists but is a slab, so asking for it as a wall gives a 500 with an
            // error_message, while an unknown element type gives a 404.
            JObject json = f.Call("GET", "element/wall/70", null, out code);
            Assert.Equal(HttpStatusCode.InternalServerError, code);
            Assert.NotNull(json["error_message"]);
            f.Call("GET", "element/beam", null, out code);
            Assert.Equal(HttpStatusCode.NotFound, code);
            json = f.Call("GET", "attributes/building_material/999", null, out code);
            Assert.Equal(HttpStatusCode.InternalServerError, code);
        }

        [Fact]
        public void Attributes_of_materials_build_ups_families_and_levels()
        {
            JObject brick = f.Get("attributes/building_material/100");
            Assert.Equal("Brick", (string)brick["header"]["name"]);
            Assert.Equal("Wienerberger", (string)brick["details"]["manufacturer"]);
            Assert.Equal("A1", (string)brick["user_data"]["properties"]["fire_class"]);

            JObject etics = f.Get("attributes/sandwich/10");
            // The build-up's thicknesses are in metres and rounded to 3 places, so 0.465 m splits
            // into 0.15, 0.30 and 0.015.
            Assert.Equal(new[] { 0.15, 0.30, 0.015 }, etics["details"]["layers"].Select(l => Math.Round((double)l["thickness"], 3)));

            JObject door = f.Get("attributes/object/60");
            Assert.Equal("door", ((string)door["details"]["object_type"]).ToLowerInvariant());

            // Levels: elevation and height both in metres.
            JObject level = f.Get("attributes/story/2");
            Assert.Equal(3.0, (double)level["level"], 6);
            Assert.Equal(3.0, (double)level["height"], 6);

            // house.rvt holds five build-ups in all; below, material 100 is the only one with user
            // data, and four materials have none.
            Assert.Equal(5, f.Get("attributes/sandwich")["attributes"].Count());
            // 32768: only those with user data; 65536: only those without.
            Assert.Equal(new[] { "100" }, ((JObject)f.Get("attributes/building_material?properties=32768")["attributes"]).Properties().Select(p => p.Name));
            Assert.Equal(4, f.Get("attributes/building_material?properties=65536")["attributes"].Count());
            Assert.Equal(new[] { "60" }, ((JObject)f.Get("attributes/object?properties=32768")["attributes"]).Properties().Select(p => p.Name));
        }

        [Fact]
        public void Set_stores_user_data_and_pset_parameters_and_the_model_keeps_them()
        {
            HttpStatusCode code;
            // The shared-parameter file lives in the user's folder: a name and GUID of this run only.
            string rw = "Rw " + Guid.NewGuid().ToString("N").Substring(0, 8);
            // Build-up 11 gets plain properties and a property set whose property carries its own
            // value and GUID; the Guid is new on each call.
            f.Call("PUT", "attributes/sandwich/11", "{\"user_data\":{\"properties\":{\"wind_load\":\"0\"}," +
                "\"property_sets\":[{\"Name\":\"Acoustics\",\"properties\":{\"" + rw + "\":{\"value\":\"52\",\"Guid\":\"" + Guid.NewGuid() + "\"}}}]}}", out code);
            Assert.Equal(HttpStatusCode.OK, code);
            f.Call("PUT", "attributes/object/63/user-data", "{\"properties\":{\"u_value\":\"0.9\"}}", out code);
            Assert.Equal(HttpStatusCode.OK, code);

            // Both the user-data sub-path and the user_data section of the full attributes answer
            // are read back.
            Assert.Contains("52", f.Get("attributes/sandwich/11/user-data").ToString());
            Assert.Contains("0.9", f.Get("attributes/object/63")["user_data"].ToString());
            Element type = f.Doc.GetElement(new ElementId(11));
            Assert.Contains(rw, new torderel.Model.Revit.UserDataStorage(f.Doc).ReadData(type));
            // A parameter whose name is the property name with a leading space is expected on the
            // type, holding the value 52.
            Assert.Contains(type.Parameters.Cast<Parameter>(), p => p.Definition.Name == " " + rw && (p.AsString() ?? "").Contains("52"));
        }

        [Fact]
        public void Set_user_data_replaces_only_the_sections_it_names()
        {
            HttpStatusCode code;
            // Only the properties section is sent, so any other section in the stored data must
            // survive the write.
            f.Call("PUT", "attributes/sandwich/10", "{\"user_data\":{\"properties\":{\"wind_load\":\"0\"}}}", out code);
            Assert.Equal(HttpStatusCode.OK, code);
            Assert.Equal("0", (string)f.Get("attributes/sandwich/10/user-data")["properties"]["wind_load"]);
            // The anchor module's <Etics> section is not in the JSON and stays.
            Assert.Contains("<Etics>", new torderel.Model.Revit.UserDataStorage(f.Doc).ReadData(f.Doc.GetElement(new ElementId(10))));
            // Written back: the wind-load test reads wind_load = 1 on this type.
            f.Call("PUT", "attributes/sandwich/10", "{\"user_data\":{\"properties\":{\"wind_load\":\"1\"}}}", out code);
        }

        [Fact]
        public void Project_settings_round_trip_through_the_project_information()
        {
            JObject read = f.Get("project-settings");
            Assert.Equal("Family house", (string)read["PROJECTNAME"]);
            Assert.Equal("Main street 1;Prague", (string)read["SITEFULLADDRESS"]);
            Assert.Equal(50.0, (double)read["PLACE_LATITUDE"], 4);

            HttpStatusCode code;
            // The address is one string with parts split by ";", and the latitude is sent in
            // degrees.
            f.Call("PUT", "project-settings", "{\"PROJECTNAME\":\"Villa\",\"SITEFULLADDRESS\":\"Lake road 5;Brno\",\"CLIENT_GIVENNAME\":\"Eva\"," +
                "\"CLIENT_FAMILYNAME\":\"Dvorak\",\"PLACE_LATITUDE\":49.2,\"PLACE_LONGITUDE\":16.6,\"ZONE\":\"B\"}", out code);
            Assert.Equal(HttpStatusCode.OK, code);

            // The ";" in the address becomes a line break in the project information, and reading
            // it back turns the break into ";" again.
            Assert.Equal("Lake road 5\nBrno", f.Doc.ProjectInformation.Address);
            Assert.Equal("Eva Dvorak", f.Doc.ProjectInformation.ClientName);
            // The site latitude is stored in radians: 49.2° × π/180 is about 0.8587.
            Assert.Equal(49.2 * Math.PI / 180, f.Doc.SiteLocation.Latitude, 6);
            read = f.Get("project-settings");
            Assert.Equal("Lake road 5;Brno", (string)read["SITEFULLADDRESS"]);
            Assert.Equal("B", (string)read["ZONE"]);
            // Written back to the project settings object again from the catalogue's side.
            f.Call("PUT", "project-settings", "{\"PROJECTNAME\":\"Family house\",\"SITEFULLADDRESS\":\"Main street 1;Prague\",\"PLACE_LATITUDE\":50.0,\"PLACE_LONGITUDE\":14.5}", out code);
        }

        [Fact]
        public void Project_settings_read_and_written_back_keep_the_client_name()
        {
            HttpStatusCode code;
            // The prefix title, given name and family name sent as three keys become one client
            // name joined by spaces.
            f.Call("PUT", "project-settings", "{\"CLIENT_PREFIXTITLE\":\"Ing.\",\"CLIENT_GIVENNAME\":\"Eva\",\"CLIENT_FAMILYNAME\":\"Dvorak\"}", out code);
            // Sending back the full answer of a read must leave the client name as it was, not
            // split or double it.
            f.Call("PUT", "project-settings", f.Get("project-settings").ToString(), out code);

            Assert.Equal("Ing. Eva Dvorak", f.Doc.ProjectInformation.ClientName);
            // Writes the model's usual values back; the whole given name goes into
            // CLIENT_GIVENNAME with no family name.
            f.Call("PUT", "project-settings", "{\"PROJECTNAME\":\"Family house\",\"SITEFULLADDRESS\":\"Main street 1;Prague\",\"CLIENT_GIVENNAME\":\"Jan Novak\",\"PLACE_LATITUDE\":50.0,\"PLACE_LONGITUDE\":14.5}", out code);
        }
    
        [Fact]
        public void Status_reports_the_bundles_plugin_revit_and_the_language()
        {
            JObject status = f.Get("status");
            Assert.Equal("TalriTor", (string)status["NAME"]);
            Assert.Equal("2.1.0", (string)status["VERSION"]);
            // SERVER_VERSION is expected to be 2020, and the language code upper-case.
            Assert.Equal("2020", (string)status["SERVER_VERSION"]);
            Assert.Equal("EN", (string)status["SERVER_LANGUAGE"]);
            Assert.Contains("cs", f.Get("status/localization")["LANGUAGES"].Values<string>());
        }

        [Fact]
        public void Reload_after_a_language_change_relabels_the_ribbon()
        {
            // The tab name is the brand from config.ini followed by " Panels".
            RibbonPanel catalogues = Ribbon.Tabs["Contoso Panels"][0];
            PushButton material = (PushButton)catalogues.GetItems().First(i => i.Name == "btnMaterial");
            try
            {
                File.WriteAllText(f.ConfigIni, "[Settings]\nLanguage=cs\nbrand=Contoso\n");
                // The reload reads config.ini again, so the file is changed before the POST.
                f.Call("POST", "status/reload-localizations", "", out HttpStatusCode code);
                Assert.Equal(HttpStatusCode.OK, code);
                Assert.Equal("Katalogy", catalogues.Title);
                Assert.Equal("Katalog\rmateriálů", material.ItemText);
                Assert.Equal("CS", (string)f.Get("status")["SERVER_LANGUAGE"]);
            }
            finally
            {
                // The finally block writes back English and reloads, so the other tests see
                // English labels even if a check above fails.
                File.WriteAllText(f.ConfigIni, "[Settings]\nLanguage=en\nbrand=Contoso\n");
                f.Call("POST", "status/reload-localizations", "", out HttpStatusCode code);
            }
            // The same panel and button objects taken before the change are checked, so the reload
            // relabels the existing ribbon items in place.
            Assert.Equal("Material\rcatalogue", material.ItemText);
            Assert.Equal("Catalogues", catalogues.Title);
        }

        /// <summary>
        /// tools/wind-load: Generate's progress window is WPF, which does not run here, so its steps
        /// run one by one: the walls whose type has wind_load = 1, their faces as the engine's XML,
        /// and the generator's own Compute on it.
        /// </summary>
        [Fact]
        public void Wind_load_on_the_flagged_walls_goes_through_the_engine()
        {
            var storage = new torderel.Model.Revit.UserDataStorage(f.Doc);
            var hosts = new FilteredElementCollector(f.Doc).OfClass(typeof(Wall)).Cast<Wall>()
                .Where(w => new MelroBex.UserData.SolveriaUserData(storage.ReadData(w.WallType)).GetProperties().GetUniquePropertyValueOrDefault("wind_load", "") == "1").ToList();
            Assert.Equal(new[] { 40, 41, 42, 43 }, hosts.Select(w => w.Id.IntegerValue));

            // The false argument is passed to the BuildingGeometry constructor as the code shows;
            // the faces of the selected walls are loaded next.
            var geometry = new torderel.Model.Revit.BuildingGeometry(f.Doc, f.App.Application, false);
            geometry.LoadFaces(hosts);
            geometry.SetConditions("WINDLOAD", 0, 3, 0, 25.0, 0, 0, 0);
            string xml = geometry.GetXmlString();
            // Compute is private, so it is found by reflection and invoked on a new generator with
            // the engine's XML and the "EN" language code.
            var compute = typeof(global::TalriTor.Generator.WindLoadGenerator).GetMethod("Compute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var generator = new global::TalriTor.Generator.WindLoadGenerator();
            geometry.SetDataFromXmlString((string)compute.Invoke(generator, new object[] { xml, "EN" }));

            var loads = geometry.AnchorData.Geometry.Polygons.Select(p => p.WindLoad).ToList();
            Assert.Equal(4, loads.Count);
            // Four polygons are expected, each load strictly between 0.3 and 2.0; the load is
            // printed when one falls outside.
            Assert.All(loads, l => Assert.True(l > 0.3 && l < 2.0, l.ToString()));
            // A geometry with no faces is the engine's ERR_EMPTY_INPUT_GEOMETRY, thrown by CheckResult.
            var empty = new torderel.Model.Revit.BuildingGeometry(f.Doc, f.App.Application, false);
            empty.SetConditions("WINDLOAD", 0, 3, 0, 25.0, 0, 0, 0);
            // Invoke wraps the exception thrown inside Compute, so the engine's error code is read
            // from the InnerException's message.
            var e = Assert.Throws<System.Reflection.TargetInvocationException>(() => compute.Invoke(generator, new object[] { empty.GetXmlString(), "EN" }));
            Assert.Equal("ERR_EMPTY_INPUT_GEOMETRY", e.InnerException.Message);
        }
    }
}
