/*
 * Exercises the MelroBex library end to end: the ini-backed Config with LocalizationManager, the
 * user-data document in its XML and JSON forms, the catalogue XML parser, the loopback HTTPServer
 * with its route handlers, and an Addon subclass that serves core routes and opens the catalogue
 * window. Every test class joins the "MelroBex" collection, because each test points Config.Init
 * at its own ini. Scratch gives each test a fresh temp folder and ini. Its Send and Text pair
 * issue one request and read the whole body, returning error responses instead of throwing so that
 * status codes can be asserted. Servers start at fixed base ports with a range size, and tests
 * read back the port actually taken with GetPort.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using MelroBex;
using MelroBex.Handlers;
using MelroBex.Handlers.Attribute;
using MelroBex.Handlers.Element;
using MelroBex.UserData;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests.MelroBexTests
{
	/// <summary>MelroBex keeps one process-wide config, so these tests run one after another.</summary>
	[CollectionDefinition("MelroBex", DisableParallelization = true)]
	public class MelroBexCollection { }

	/// <summary>
	/// Nothing here deletes what it creates, so every call leaves a folder behind in the temp
	/// directory.
	/// </summary>
	static class Scratch
	{
		public static string Dir()
		{
			// The "N" format gives 32 hex digits without hyphens, so each call yields a new folder
			// name that is valid on any path, and two tests never write into the same folder.
			string dir = Path.Combine(Path.GetTempPath(), "melrobex-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>A config.ini in a new folder; returns its path.</summary>
		public static string Ini(string text)
		{
			// Each ini gets a folder of its own, so the localization files or catalogue folders a
			// test puts next to it cannot be picked up by another test.
			string ini = Path.Combine(Dir(), "config.ini");
			File.WriteAllText(ini, text);
			return ini;
		}

		/// <summary>
		/// With a body, the request stream is written and closed before GetResponse sends the
		/// request. An HTTP error status makes GetResponse throw a WebException that carries the
		/// response, and that response is returned so callers can check 404 or 500. A WebException
		/// without a response, such as a refused connection or the 10 s timeout, still propagates
		/// and fails the test.
		/// </summary>
		public static HttpWebResponse Send(string url, string method = "GET", string body = null)
		{
			var request = (HttpWebRequest)WebRequest.Create(url);
			request.Method = method;
			request.Timeout = 10000;
			if (body != null)
				using (var w = new StreamWriter(request.GetRequestStream()))
					w.Write(body);
			try { return (HttpWebResponse)request.GetResponse(); }
			catch (WebException ex) when (ex.Response != null) { return (HttpWebResponse)ex.Response; }
		}

		/// <summary>
		/// Disposes the response after reading the body to its end, so the usual Send(...).Text()
		/// chain releases the connection each time.
		/// </summary>
		public static string Text(this HttpWebResponse response)
		{
			using (response)
			using (var r = new StreamReader(response.GetResponseStream()))
				return r.ReadToEnd();
		}
	}

	[Collection("MelroBex")]
	public class ConfigAndLocalizationTests
	{
		[Fact]
		public void ConfigReadsIniKeysAndLangIsTheUpdatersLanguage()
		{
			// The test expects lookups to ignore the section: Language under [Settings] answers to
			// "lang", and "brand = acme" shows that spaces around '=' are trimmed. This ini uses
			// CRLF endings while the other tests use LF.
			Config.Init(Scratch.Ini("[Settings]\r\nLanguage=de\r\nbrand = acme\r\n[Paths]\r\nTexturesDir=C:\\tex\r\nFlag=yes\r\n"));
			var config = new Config();
			Assert.Equal("de", config.GetProperty("lang"));
			Assert.Equal("acme", config.GetProperty("brand"));
			// An absent key is expected to read as an empty string, not null.
			Assert.Equal("", config.GetProperty("missing"));
			Assert.Equal("C:\\tex", config.TexturesDir);
			// The text "yes" is expected to read as true. The second argument is the default.
			Assert.True(config.GetBoolProperty("Flag", false));
			// This ini sets no LocalizationDirPath, so the default folder is expected to exist
			// already.
			Assert.True(Directory.Exists(config.LocalizationDirPath));
		}

		[Fact]
		public void GetStringFillsValuesReplacesNewlinesAndFallsBackToEnglishThenCode()
		{
			string loc = Scratch.Dir();
			// Lines starting with '#' are comments. The two characters backslash and n in a value
			// stand for a line break, which GetString replaces with the newline character it is
			// given.
			File.WriteAllText(Path.Combine(loc, "en.txt"), "# comment\nHello=Hello {0} and {1}\\nbye\nOnlyEn=English\n");
			File.WriteAllText(Path.Combine(loc, "de.txt"), "Hello=Hallo {0}\\nund {1}\n");
			Config.Init(Scratch.Ini("[Settings]\nLanguage=de\nLocalizationDirPath=" + loc + "\n"));
			LocalizationManager.ReloadLocalizations(false);
			// Traced: the de entry "Hallo {0}\nund {1}" with '\r' as the break and A, B as the
			// values becomes "Hallo A\rund B", with {0} and {1} indexing the values as in
			// string.Format.
			Assert.Equal("Hallo A\rund B", LocalizationManager.GetString("Hello", '\r', "A", "B"));
			// OnlyEn is absent from de.txt, so the English entry is used. A code found in neither
			// table comes back unchanged.
			Assert.Equal("English", LocalizationManager.GetString("OnlyEn"));
			Assert.Equal("NoSuchCode", LocalizationManager.GetString("NoSuchCode"));
			// GetLang maps the short code "de" to the full culture code "de-DE". Without an
			// argument it returns the current language.
			Assert.Equal("de-DE", LocalizationManager.GetLang("de").iFullCode);
			Assert.Equal("de", LocalizationManager.GetLang().iShortCode);

			// A language switch written to config.ini is picked up on reload.
			new Config().SetProperty("lang", "en");
			// Unlike the earlier calls, this reload passes true. The same code then resolves from
			// en.txt, and with '\n' as the break it gives "Hello A and B\nbye".
			LocalizationManager.ReloadLocalizations(true);
			Assert.Equal("Hello A and B\nbye", LocalizationManager.GetString("Hello", '\n', "A", "B"));
		}

		[Fact]
		public void ShippedTablesHoldTheCodesTheAddinAsks()
		{
			// No LocalizationDirPath is set, so the default tables are read. The loop checks only
			// that each code translates to something other than itself.
			Config.Init(Scratch.Ini("[Settings]\nLanguage=cs\n"));
			LocalizationManager.ReloadLocalizations(false);
			foreach (string code in new[] { "BtnAdd", "PanelCatalogues", "Var2", "name" })
				Assert.NotEqual(code, LocalizationManager.GetString(code));
			// The same error code is checked in Czech and then, after switching the config, in
			// English. In both, the file name fills the {0} slot.
			Assert.Equal("Soubor a.xml nebyl nalezen.", LocalizationManager.GetString("ErrFileNotFound", '\r', "a.xml"));
			Config.Init(Scratch.Ini("[Settings]\nLanguage=en\n"));
			LocalizationManager.ReloadLocalizations(false);
			Assert.Equal("File a.xml was not found.", LocalizationManager.GetString("ErrFileNotFound", '\r', "a.xml"));
		}
	}

	[Collection("MelroBex")]
	public class UserDataTests
	{
		/// <summary>
		/// The seed document: one property set, with Name thermal, Title Thermal and Guid g1,
		/// holding one property with a value and a unit.
		/// </summary>
		const string Sets = "<UserData><PropertySets><PropertySet Name=\"thermal\" Title=\"Thermal\" Guid=\"g1\">"
			+ "<Property Name=\"lambda\" Title=\"Lambda\" Unit=\"W/mK\">0.04</Property></PropertySet></PropertySets></UserData>";

		[Fact]
		public void UserDataSerializesParsesBackAndRoundTripsThroughJson()
		{
			// Both writes go through a separate GetProperties result disposed at the end of its
			// using block. The second write replaces wind_load instead of adding a duplicate, so
			// the read gives "0".
			var data = new SolveriaUserData(Sets);
			using (var p = data.GetProperties())
				p.SetUniquePropertyValue("wind_load", "1");
			using (var p = data.GetProperties())
				p.SetUniquePropertyValue("wind_load", "0");
			Assert.Equal("0", data.GetProperties().GetUniquePropertyValueOrDefault("wind_load"));
			// A property makes the data non-default. MakeDefault at the end of the test brings
			// IsDefault back to true.
			Assert.False(data.IsDefault());

			// Reparsing the serialized text must give identical text again, which pins down the
			// serialized form.
			var parsed = new SolveriaUserData(data.ToString());
			Assert.Equal(data.ToString(), parsed.ToString());
			var set = parsed.GetPropertySets().Single();
			// The Title attribute surfaces as Name and the Name attribute as Code: the set reads
			// back as Name "Thermal", Code "thermal", Guid "g1".
			Assert.Equal(new[] { "Thermal", "thermal", "g1" }, new[] { set.Name, set.Code, set.Guid });
			var lambda = set.Single();
			// A property without a Description attribute reads back as "" rather than null.
			Assert.Equal(new[] { "Lambda", "0.04", "W/mK", "" }, new[] { lambda.Name, lambda.Value, lambda.Unit, lambda.Description });

			var fromJson = new SolveriaUserData();
			// In the JSON form, property sets sit in a "property_sets" array, and each set's
			// properties are keyed by property code, each holding a "value".
			fromJson.FromJson(JObject.Parse(data.ToJsonString()));
			Assert.Equal(data.ToString(), fromJson.ToString());
			Assert.Equal("0.04", (string)JObject.Parse(data.ToJsonString())["property_sets"][0]["properties"]["lambda"]["value"]);

			data.MakeDefault();
			Assert.True(data.IsDefault());
		}

		[Fact]
		public void BrokenUserDataFailsToParse()
		{
			// An unclosed document makes the constructor throw a plain Exception whose message
			// contains "error". Set reports the same kind of failure as a non-zero return and
			// keeps the message for GetLastParseErrorMsg.
			var ex = Assert.Throws<Exception>(() => new SolveriaUserData("<UserData><XMLProperties>"));
			Assert.Contains("error", ex.Message);
			var data = new SolveriaUserData();
			Assert.NotEqual(0, data.Set("not xml"));
			Assert.NotEqual("", data.GetLastParseErrorMsg());
		}

		[Fact]
		public void XmlParserReadsUserDataByZeroBasedPath()
		{
			string file = Path.Combine(Scratch.Dir(), "sandwich.xml");
			// Three elements carry user data: the root and the Material of each of the two layers.
			// Each holds a different value of k, so the test can tell which element a path
			// reached.
			File.WriteAllText(file, "<Sandwich><SolveRiaUserData><XMLProperties><Property Name=\"k\">root</Property></XMLProperties></SolveRiaUserData>"
				+ "<Layers><Layer><Material><SolveRiaUserData><XMLProperties><Property Name=\"k\">first</Property></XMLProperties></SolveRiaUserData></Material></Layer>"
				+ "<Layer><Material><SolveRiaUserData><XMLProperties><Property Name=\"k\">second</Property></XMLProperties></SolveRiaUserData></Material></Layer></Layers></Sandwich>");
			using (var parser = new XMLParser())
			{
				Assert.Equal(0, parser.Parse(file));
				// Indexes count from 0, so Layer[1] is the second layer and yields "second". The
				// empty path selects the root element.
				Assert.Equal("second", parser.GetUserData("Layers/Layer[1]/Material").GetProperties().GetUniquePropertyValue("k"));
				Assert.Equal("root", parser.GetUserData("").GetProperties().GetUniquePropertyValue("k"));
				// Only two layers exist, so Layer[2] finds nothing, and the test expects the
				// wrapper to throw KeyNotFoundException rather than return empty data.
				Assert.Throws<KeyNotFoundException>(() => parser.GetUserData("Layers/Layer[2]/Material"));
				// The same parser is reused on a file with an unclosed root element, and Parse
				// must now report failure.
				File.WriteAllText(file, "<Sandwich>");
				Assert.NotEqual(0, parser.Parse(file));
			}
		}

		[Fact]
		public void EmptyGeometryAndAttributeJsonRoundTrip()
		{
			// A default Shape3D survives a JSON round trip with an empty face list.
			var shape = new Shape3D();
			var back = new Shape3D();
			back.FromJson(shape.ToJson());
			Assert.Empty(back.Faces);

			var material = new BuildingMaterialAttributes { FullDescription = "Mineral wool" };
			var read = new BuildingMaterialAttributes();
			read.FromJson(material.ToJson());
			Assert.Equal("Mineral wool", read.FullDescription);
			var obj = new ObjectAttributes();
			// The JSON string "door" is expected to map to the ObjectType.Door instance itself.
			// Assert.Same checks identity, not only equality.
			obj.FromJson(new JObject { ["object_type"] = "door" });
			Assert.Same(ObjectType.Door, obj.ObjectType);
			// Flat properties land in nested JSON objects: ContourPen under contour.pen and
			// EdgeSurfaceRight under surface.edge_right.
			Assert.Equal("p1", (string)new WallAttributes { ContourPen = "p1" }.ToJson()["contour"]["pen"]);
			Assert.Equal(2.0, (double)new BeamQuantities { EdgeSurfaceRight = 2 }.ToJson()["surface"]["edge_right"]);
		}
	}

	[Collection("MelroBex")]
	public class ServerTests
	{
		/// <summary>
		/// Completes the callback from a thread-pool thread after HandleRequest has returned, so
		/// the tests cover a later answer from another thread. The reply is the method, the path
		/// with its query, and the body, separated by spaces.
		/// </summary>
		class Echo : IHTTPRequestHandler
		{
			public void HandleRequest(HTTPRequest request, HTTPRequestCallback callback)
			{
				ThreadPool.QueueUserWorkItem(_ => callback.Completed(HttpStatusCode.OK, request.GetMethod() + " " + request.GetUri().PathAndQuery + " " + request.GetBodyAsString()));
			}
		}

		/// <summary>
		/// Supports walls only. HandleElement indexes query["geometry"] directly, so a request
		/// without that parameter would throw KeyNotFoundException inside the handler.
		/// </summary>
		class Walls : IElementHandler, IWindLoadHandler
		{
			public ISet<ElementType> GetSupportedElements() => new HashSet<ElementType> { ElementType.Wall };
			public void HandleElements(ElementType type, Dictionary<string, string> query, HTTPJsonRequestCallback callback) => callback.Completed(HttpStatusCode.OK, new JObject { ["all"] = type.ToString() });
			public void HandleElement(ElementType type, string id, Dictionary<string, string> query, HTTPJsonRequestCallback callback) => callback.Completed(HttpStatusCode.OK, new JObject { ["id"] = id, ["geometry"] = query["geometry"] });
			public void HandleWindLoad(JObject parameters, HTTPRequestCallback callback) => callback.Completed(HttpStatusCode.OK, parameters.ToString(Newtonsoft.Json.Formatting.None));
		}

		/// <summary>
		/// The test only constructs this subclass against the server, so the base constructor must
		/// register its routes there.
		/// </summary>
		class Requests : RequestsHandler
		{
			public Requests(HTTPServer server) : base(server) { }
			protected override IElementHandler GetElementHandler() => new Walls();
			protected override IWindLoadHandler GetWindLoadHandler() => new Walls();
		}

		[Fact]
		public void RequestsHandlerAnswersOnLoopbackWithCapturedIdInQuery()
		{
			using (var server = new HTTPServer("test"))
			{
				new Requests(server);
				// Listens on the first free port from 24700 on, within a range of 50.
				server.StartServer(24700, 50);
				string root = "http://127.0.0.1:" + server.GetPort();
				// The 7 from the path reaches HandleElement as the id, and geometry=1 from the
				// query comes through as the string "1".
				Assert.Equal("{\"id\":\"7\",\"geometry\":\"1\"}", Scratch.Send(root + "/element/wall/7?geometry=1").Text());
				// Without an id the list handler answers, and the test expects the element type to
				// appear in lower case.
				Assert.Equal("{\"all\":\"wall\"}", Scratch.Send(root + "/element/wall").Text());
				Assert.Equal("{\"STANDARD\":\"EN\"}", Scratch.Send(root + "/tools/wind-load", "POST", "{\"STANDARD\":\"EN\"}").Text());
				// A body that is not JSON reaches the wind-load handler as an empty object, which
				// it echoes back as "{}".
				Assert.Equal("{}", Scratch.Send(root + "/tools/wind-load", "POST", "not json").Text());
				// Door is not among the supported elements, so the route answers 404.
				var missing = Scratch.Send(root + "/element/door/1");
				Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
				missing.Close();
			}
		}

		[Fact]
		public void RoutesMatchWithOrWithoutCaptureAndAnswerLaterFromAnotherThread()
		{
			using (var server = new HTTPServer("echo"))
			{
				// The "(id)" segment of the route captures the path segment after "things/".
				server.RegisterRequestHandler(new Echo(), "things/(id)");
				server.StartServer(24760, 40);
				string root = "http://127.0.0.1:" + server.GetPort();
				// The captured "a%20b" moves into the query, ahead of the original x=1, and the
				// path shrinks to "/things". A GET has no body, which leaves the trailing space.
				Assert.Equal("GET /things?id=a%20b&x=1 ", Scratch.Send(root + "/things/a%20b?x=1").Text());
				// "/Things" is expected to match case-insensitively even without the captured
				// segment, and the PUT body is echoed.
				Assert.Equal("PUT /things body", Scratch.Send(root + "/Things", "PUT", "body").Text());
				// An extra segment after the capture matches no route and gets 404.
				Assert.Equal(HttpStatusCode.NotFound, Scratch.Send(root + "/things/1/more").StatusCode);
			}
		}

		[Fact]
		public void ServersTakeTheNextFreePortAndFailWhenTheRangeIsFull()
		{
			using (var first = new HTTPServer("a"))
			using (var second = new HTTPServer("b"))
			using (var third = new HTTPServer("c"))
			{
				// With a range of 2 starting at the first server's port, the second server takes
				// the next port. The third then finds both ports in its range busy, throws
				// BTException and stays stopped.
				first.StartServer(24800, 2);
				second.StartServer(first.GetPort(), 2);
				Assert.Equal(first.GetPort() + 1, second.GetPort());
				Assert.Throws<BTException>(() => third.StartServer(first.GetPort(), 2));
				Assert.False(third.IsRunning());
				second.StopServer();
				Assert.False(second.IsRunning());
			}
		}
	}

	[Collection("MelroBex")]
	public class AddonTests
	{
		/// <summary>
		/// Handles sandwiches and building materials. The Get methods write info.Id into a "guid"
		/// user-data property when userData is set, so a route's answer shows which id reached the
		/// handler. The material setter throws, which lets the failure path of a set be checked.
		/// </summary>
		class Materials : AttributeHandler, IBuildingMaterialHandler, ISandwichHandler
		{
			public override IBuildingMaterialHandler GetBuildingMaterialHandler() => this;
			public override ISandwichHandler GetSandwichHandler() => this;
			public IEnumerable<string> ListSandwiches() => new[] { "s1" };
			public void GetSandwichInfo(ref SandwichInfo info) => info.userData?.GetProperties().SetUniquePropertyValue("guid", info.Id);
			public void SetSandwichInfo(SandwichInfo info) { }
			public IEnumerable<string> ListBuildingMaterials() => new[] { "m1" };
			public void GetBuildingMaterialInfo(ref BuildingMaterialInfo info)
			{
				info.userData?.GetProperties().SetUniquePropertyValue("guid", info.Id);
			}
			public void SetBuildingMaterialInfo(BuildingMaterialInfo info) => throw new InvalidOperationException("read only");
		}

		class TestAddon : Addon
		{
			public readonly List<string> Received = new List<string>();
			/// <summary>
			/// BTVersion 2.1 with no further parts is reported later as "2.1.0".
			/// </summary>
			public TestAddon(string ini) : base(false, false, 10, new BTVersion { major = 2, minor = 1 }, ini) { }
			public void Start(int port) => InitServer(port, 50);
			protected override IAttributeHandler InitAttributeHandler() => new Materials();
			protected override StatusHandler InitStatusHandler() => new StatusHandler();
			/// <summary>
			/// Records the names of the files handed over, under a lock on the list, then completes
			/// with code 3 and the message "imported", which the catalogue window shows.
			/// </summary>
			protected override void ProcessFilesOfDirectory(string path, StringCompletedCallback callback)
			{
				lock (Received)
					Received.AddRange(Directory.GetFiles(path).Select(Path.GetFileName));
				callback.Completed("imported", 3);
			}
		}

		[Fact]
		public void AddonServesTheCoreRoutesAndReportsAFailedSet()
		{
			using (var addon = new TestAddon(Scratch.Ini("[Settings]\nLanguage=en\n")))
			{
				addon.Start(24850);
				string root = "http://127.0.0.1:" + addon.GetPort();
				// The /status answer carries VERSION built from the BTVersion given to the base
				// constructor.
				Assert.Equal("2.1.0", (string)JObject.Parse(Scratch.Send(root + "/status").Text())["VERSION"]);
				// The supported list names sandwich before building_material.
				Assert.Equal("{\"supported\":[\"sandwich\",\"building_material\"]}", Scratch.Send(root + "/attributes").Text());
				// The user-data route answers with the data GetSandwichInfo filled, so "guid"
				// holds the id s1 taken from the path.
				Assert.Equal("s1", (string)JObject.Parse(Scratch.Send(root + "/attributes/sandwich/s1/user-data").Text())["properties"]["guid"]);
				// The numeric type 14 routes the set to the building-material handler. Its
				// InvalidOperationException is expected to come back as status 500 with a non-"0"
				// error field.
				var set = Scratch.Send(root + "/attributes/14/m1", "PUT", "{}");
				Assert.Equal(HttpStatusCode.InternalServerError, set.StatusCode);
				Assert.NotEqual("0", (string)JObject.Parse(set.Text())["error"]);
				// A PUT of project settings answers code 0, and a following GET returns the stored
				// GUID.
				Assert.Equal(0, (int)JObject.Parse(Scratch.Send(root + "/project-settings", "PUT", "{\"GUID\":\"p\"}").Text())["code"]);
				Assert.Equal("p", (string)JObject.Parse(Scratch.Send(root + "/project-settings").Text())["GUID"]);
			}
		}

		[Fact]
		public void CatalogueWindowHandsTheUnpackedPackageOver()
		{
			string catalogue = Scratch.Dir();
			// The catalogue folder holds one package, Materials/brick, with brick.xml in it.
			Directory.CreateDirectory(Path.Combine(catalogue, "Materials", "brick"));
			File.WriteAllText(Path.Combine(catalogue, "Materials", "brick", "brick.xml"), "<Material/>");
			using (var addon = new TestAddon(Scratch.Ini("[Paths]\nCatalogueDir=" + catalogue + "\n")))
			{
				// The window opens on its own UI thread, so the test polls Application.OpenForms
				// every 100 ms, for up to 10 s, until a form with this title appears.
				addon.ExecuteAddonCommand(Addon.AddonCommand.KBimTool_Materials);
				Form form = null;
				for (int i = 0; i < 100 && form == null; i++, Thread.Sleep(100))
					form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Catalogue - Materials");
				Assert.NotNull(form);
				var list = form.Controls.OfType<ListBox>().Single();
				// Controls are touched only through form.Invoke, on the form's own thread: the
				// first list item (brick) is selected and the panel's only button clicked.
				form.Invoke((Action)(() => { list.SelectedIndex = 0; form.Controls.OfType<Panel>().Single().Controls.OfType<Button>().Single().PerformClick(); }));
				string status = "";
				// Polls the status label the same way until its text contains "code", which marks
				// the end of the import.
				for (int i = 0; i < 100 && !status.Contains("code"); i++, Thread.Sleep(100))
					status = (string)form.Invoke((Func<string>)(() => form.Controls.OfType<Panel>().Single().Controls.OfType<Label>().Single().Text));
				// Only brick.xml was handed to ProcessFilesOfDirectory. The label joins the
				// package name with the callback's code 3 and message "imported".
				Assert.Equal(new[] { "brick.xml" }, addon.Received);
				Assert.Equal("brick: completed with code 3 (imported)", status);
				// Closes the catalogue window opened by the command.
				addon.CloseCefWindow();
			}
		}
	}
}
