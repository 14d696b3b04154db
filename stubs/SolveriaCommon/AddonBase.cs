// Stands in for the add-in core's native add-in object (AddonBase_*, InitProjectSettings, AttributeType*): it is
// also the add-in's HTTP server (Http.cs) and serves the routes the core owned for the registered callbacks:
//   GET  status                      add-in info          GET  status/localization     localization info
//   GET  status/selection, status/pens (when supported)   POST status/reload-localizations
//   GET  attributes                  supported types      GET  attributes/<type>[?properties=<flags>]  list
//   GET  attributes/<type>/<id>[?properties=<flags>]      PUT|POST attributes/<type>/<id>   set (JSON body)
//   GET|PUT|POST attributes/<type>/<id>/user-data         user data as JSON
//   GET|PUT|POST project-settings     GET project-settings/offset
//   GET|PUT|POST data/addon/<module>/<type>, data/project/<module>/<type>   custom data (body = data to set)
// <type> is a name of AttributeTypeToString (e.g. building_material) or its number. Alerts, warnings and
// approvals the callbacks leave unhandled become message boxes; ExecuteAddonCommand opens the catalogue stand-in
// (CatalogueWindow.cs) in place of the embedded browser.
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal partial class AddonCore : Server
		{
			public BTVersion Version;
			public AddonBaseCB_ProcessCompleted ProcessCompleted;
			public AddonBaseCB_ProcessFilesOfDirectory ProcessFiles;
			public AddonBaseCB_InitProgressWindow InitProgressWindow;
			public ProgressWindowHandler_HandleCommand ProgressCommand;
			public AddonBaseCB_ShowApproval ShowApproval;
			public AddonBaseCB_ShowAlert ShowAlert;
			public AddonBaseCB_ShowWarning ShowWarning;
			public IntPtr Window;
			public string Software = "", Brand = "";
			public bool HideOnClose, ProjectOpen;
			public readonly string Uid = Guid.NewGuid().ToString();

			public StatusHandler_DoGetSelection GetSelection;
			public StatusHandler_DoGetPens GetPens;
			public StatusHandler_DoGetAddonInfo GetAddonInfo;
			public StatusHandler_DoGetLocalizationInfo GetLocalizationInfo;
			public StatusHandler_ReloadLocalizations ReloadLocalizations;

			public AttributeHandler_HandleAttribute HandleAttribute;
			public AttributeHandler_HandleSetAttribute HandleSetAttribute;
			public AttributeHandler_HandleAttributes HandleAttributes;
			public AttributeHandler_GetSupportedAttributes GetSupportedAttributes;
			public AttributeHandler_GetAttributeUserData GetAttributeUserData;
			public AttributeHandler_SetAttributeUserData SetAttributeUserData;

			public CustomDataHandler_HandleProjectData HandleProjectData;
			public CustomDataHandler_HandleAddonData HandleAddonData;

			static bool Is(string[] path, params string[] names) => path.Length == names.Length && names.Select((n, i) => n == null || string.Equals(n, path[i], StringComparison.OrdinalIgnoreCase)).All(b => b);

			public override bool ServeOwnRoute(int id, Request request, string[] path)
			{
				bool write = request.Method == "PUT" || request.Method == "POST";
				NameValueCollection query = request.Context.Request.QueryString;
				string body = Encoding.UTF8.GetString(request.Body);

				if (GetAddonInfo != null && Is(path, "status"))
					return Status(id, GetAddonInfo.Invoke, new JObject { ["VERSION"] = Version.major + "." + Version.minor + "." + Version.build, ["BRAND"] = Brand, ["UID"] = Uid, ["PROJECT_OPEN"] = ProjectOpen });
				if (GetLocalizationInfo != null && Is(path, "status", "localization"))
				{
					var info = new LangInfo();
					LocalizationManager_GetLang(ref info, null);
					return Status(id, GetLocalizationInfo.Invoke, new JObject { ["LANGUAGE"] = info.iShortCode, ["LANGUAGES"] = new JArray(s_languages.Select(l => l[0])) });
				}
				if (GetSelection != null && Is(path, "status", "selection"))
					return Status(id, GetSelection.Invoke, new JObject());
				if (GetPens != null && Is(path, "status", "pens"))
					return Status(id, GetPens.Invoke, new JObject());
				if (ReloadLocalizations != null && Is(path, "status", "reload-localizations"))
				{
					ReloadLocalizations();
					Respond(id, 200, "{}", "application/json");
					return true;
				}
				if (HandleAttributes != null && path.Length >= 1 && path.Length <= 4 && Is(path.Take(1).ToArray(), "attributes"))
					return Attributes(id, path, write, query, body);
				if (s_projectSync != null && Is(path, "project-settings"))
				{
					int completable = NewCompletable((code, json, unused) => Respond(id, code == 0 ? 200 : 500, string.IsNullOrEmpty(json) ? "{}" : json, "application/json"));
					if (write)
						s_projectSave(body, NewCompletable((code, unused1, unused2) => CompleteCallback_String(completable, code, new JObject { ["code"] = code }.ToString(Formatting.None))));
					else
						s_projectSync(completable);
					return true;
				}
				if (s_projectOffset != null && Is(path, "project-settings", "offset"))
				{
					TPoint3D offset;
					bool valid = s_projectOffset(out offset);
					Respond(id, 200, new JObject { ["valid"] = valid, ["x"] = offset.x, ["y"] = offset.y, ["z"] = offset.z }.ToString(Formatting.None), "application/json");
					return true;
				}
				if (HandleAddonData != null && (Is(path, "data", "addon", null, null) || Is(path, "data", "project", null, null)))
				{
					byte[] data = write ? request.Body : null;
					bool taken = Is(path, "data", "addon", null, null)
						? HandleAddonData(id, path[3], path[2], data, data?.Length ?? 0)
						: HandleProjectData(id, path[3], path[2], data, data?.Length ?? 0);
					if (!taken)
						Respond(id, 404, "No data " + path[2] + "/" + path[3] + ".");
					return true;
				}
				return false;
			}

			delegate bool StatusCall(ref string json);

			static bool Status(int id, StatusCall call, JObject prefilled)
			{
				string json = prefilled.ToString(Formatting.None);
				bool ok = call(ref json);
				Respond(id, ok ? 200 : 500, json, "application/json");
				return true;
			}

			static int Flags(NameValueCollection query) => int.TryParse(query["properties"], out int flags) ? flags : 7;

			bool Attributes(int id, string[] path, bool write, NameValueCollection query, string body)
			{
				if (path.Length == 1)
				{
					int mask = GetSupportedAttributes?.Invoke() ?? 0;
					var types = Enumerable.Range(1, 31).Where(t => (mask & (1 << (t - 1))) != 0).Select(t => AttributeTypeToString(t));
					Respond(id, 200, new JObject { ["supported"] = new JArray(types) }.ToString(Formatting.None), "application/json");
					return true;
				}
				int type;
				if (!int.TryParse(path[1], out type))
					type = AttributeTypeFromString(path[1]);
				string json = "{}";
				int rc;
				if (path.Length == 2)
					rc = HandleAttributes(type, Flags(query), ref json);
				else if (path.Length == 3 && write)
					rc = HandleSetAttribute(type, path[2], body);
				else if (path.Length == 3)
				{
					rc = HandleAttribute(type, path[2], Flags(query), ref json);
					if (rc == 0 && JObject.Parse(json)["stack_trace"] != null)
						rc = -5;
				}
				else if (string.Equals(path[3], "user-data", StringComparison.OrdinalIgnoreCase))
				{
					IntPtr userData = SolveriaUserData_Create();
					try
					{
						// A write starts from the stored user data, so the sections the JSON leaves out (such as <Etics>) stay.
						rc = GetAttributeUserData(type, path[2], userData);
						if (rc == 0 && write)
							rc = SolveriaUserData_FromJson(userData, body) != 0 ? -5 : SetAttributeUserData(type, path[2], userData);
						if (rc == 0 && !write)
							json = SolveriaUserData_ToJson(userData);
					}
					finally
					{
						SolveriaUserData_Delete(userData);
					}
				}
				else
					return false;
				if (rc != 0 && json == "{}")
					json = new JObject { ["error"] = rc }.ToString(Formatting.None);
				Respond(id, rc == 0 ? 200 : 500, json, "application/json");
				return true;
			}

			public void Alert(string title, string text)
			{
				if (ShowAlert == null || !ShowAlert(text, title))
					MessageBox.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}

			public void Warning(string text)
			{
				if (ShowWarning == null || !ShowWarning(text))
					MessageBox.Show(text, Software, MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}

			/// <summary>1 approved, 2 disapproved; the callback's 0 asks through a message box.</summary>
			public bool Approve(string text, string title)
			{
				int result = ShowApproval?.Invoke(text, title) ?? 0;
				if (result == 0)
					result = MessageBox.Show(text, title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes ? 1 : 2;
				return result == 1;
			}

			/// <summary>Progress-window commands: 10 show, 11 new phase, 12 set value, 13 hide.</summary>
			public int Progress(int command, string title, string phaseTitle, int phases, double value)
			{
				lock (this)
				{
					if (ProgressCommand == null && InitProgressWindow != null)
						ProgressCommand = InitProgressWindow(Window);
				}
				return ProgressCommand?.Invoke(new ProgressWindowInfo(title, phaseTitle, phases, 0d, 100d, value), command) ?? -1;
			}
		}

		static AddonCore Addon(IntPtr addon) => Deref<AddonCore>(addon);

		public static IntPtr AddonBase_Create(bool executeRequestsInMainThread, bool processDownloadInMainThread, int periodicCheckIntervalS, BTVersion version, AddonBaseCB_ProcessCompleted processCompleted, AddonBaseCB_GetCredentialsForRealm getCredentials, AddonBaseCB_ProcessFilesOfDirectory processFiles, AddonBaseCB_HandleCustomUserMessage handleCustomMessage, AddonBaseCB_Finished finished, AddonBaseCB_InitProgressWindow initProgressWindow, AddonBaseCB_ShowApproval showApproval, AddonBaseCB_ShowAlert showAlert, AddonBaseCB_ShowWarning showWarning, AddonBaseCB_DoEvents doEvents)
		{
			return NewHandle(new AddonCore
			{
				Name = "Addon", Version = version, ProcessCompleted = processCompleted, ProcessFiles = processFiles,
				InitProgressWindow = initProgressWindow, ShowApproval = showApproval, ShowAlert = showAlert, ShowWarning = showWarning
			});
		}

		public static void AddonBase_Delete(IntPtr addon)
		{
			object o;
			if (addon != IntPtr.Zero && s_handles.TryGetValue(addon.ToInt64(), out o) && o is AddonCore core)
			{
				try { core.CloseCatalogue(); }
				catch (Exception) { } // called from finalizers too
			}
			HTTPServer_Delete(addon);
		}

		public static void AddonBase_InitAddon(IntPtr addon, IntPtr addonServerWindow, string addonSoftware, string brand, bool hideOnClose)
		{
			AddonCore a = Addon(addon);
			a.Window = addonServerWindow;
			a.Software = addonSoftware ?? "";
			a.Brand = brand ?? "";
			a.HideOnClose = hideOnClose;
			a.Name = a.Software;
		}

		public static void AddonBase_RegisterStatusHandler(IntPtr addon, StatusHandler_DoGetSelection getSelection, StatusHandler_DoGetPens getPens, StatusHandler_DoGetAddonInfo getAddonInfo, StatusHandler_DoGetLocalizationInfo getLocalizationInfo, StatusHandler_ReloadLocalizations reloadLocalizations)
		{
			AddonCore a = Addon(addon);
			a.GetSelection = getSelection;
			a.GetPens = getPens;
			a.GetAddonInfo = getAddonInfo;
			a.GetLocalizationInfo = getLocalizationInfo;
			a.ReloadLocalizations = reloadLocalizations;
		}

		public static void AddonBase_RegisterAttributeHandler(IntPtr addon, AttributeHandler_HandleAttribute handleAttribute, AttributeHandler_HandleSetAttribute handleSetAttribute, AttributeHandler_HandleAttributes handleAttributes, AttributeHandler_GetSupportedAttributes getSupportedAttributes, AttributeHandler_GetAttributeUserData getAttributeUserData, AttributeHandler_SetAttributeUserData setAttributeUserData)
		{
			AddonCore a = Addon(addon);
			a.HandleAttribute = handleAttribute;
			a.HandleSetAttribute = handleSetAttribute;
			a.HandleAttributes = handleAttributes;
			a.GetSupportedAttributes = getSupportedAttributes;
			a.GetAttributeUserData = getAttributeUserData;
			a.SetAttributeUserData = setAttributeUserData;
		}

		public static void AddonBase_RegisterCustomDataHandler(IntPtr addon, CustomDataHandler_HandleProjectData handleProjectData, CustomDataHandler_HandleAddonData handleAddonData)
		{
			AddonCore a = Addon(addon);
			a.HandleProjectData = handleProjectData;
			a.HandleAddonData = handleAddonData;
		}

		public static void AddonBase_InitServer(IntPtr addon, int port, int portRange) => HTTPServer_StartServer(addon, port, portRange);

		public static void AddonBase_ExecuteAddonCommand(IntPtr addon, int commandId) => Addon(addon).OpenCatalogue(commandId);

		public static void AddonBase_ShowAlert(IntPtr addon, int title, string text) => Addon(addon).Alert(LocalizationManager_Get(title), text);

		public static void AddonBase_ShowWarning(IntPtr addon, string text) => Addon(addon).Warning(text);

		public static void AddonBase_ShowCefWindow(IntPtr addon) => Addon(addon).ShowCatalogue();

		public static void AddonBase_CloseCefWindow(IntPtr addon) => Addon(addon).CloseCatalogue();

		/// <summary>No caller; the catalogue is local, so there is nothing to probe.</summary>
		public static void AddonBase_TestNetworkConnectivity(IntPtr addon, string url) => Addon(addon);

		/// <summary>No caller; the catalogue stand-in shows no selection.</summary>
		public static void AddonBase_SelectionChanged(IntPtr addon, IntPtr data) => Addon(addon);

		public static void AddonBase_ProjectSettingsChanged(IntPtr addon, bool possibly) => Addon(addon);

		public static void AddonBase_ProjectOpened(IntPtr addon) => Addon(addon).ProjectOpen = true;

		public static void AddonBase_ProjectClosed(IntPtr addon) => Addon(addon).ProjectOpen = false;

		public static string AddonBase_GetUID(IntPtr addon) => Addon(addon).Uid;

		// ---- project settings: global, served by the add-in's project-settings routes ----
		static ProjectSettings_SyncFromSystem s_projectSync;
		static ProjectSettings_SaveToSystem s_projectSave;
		static ProjectSettings_GetCoordinateSystemOffset s_projectOffset;

		public static void InitProjectSettings(ProjectSettings_SyncFromSystem syncFromSystem, ProjectSettings_SaveToSystem saveToSystem, ProjectSettings_GetCoordinateSystemOffset getCoordinateSystemOffset)
		{
			s_projectSync = syncFromSystem;
			s_projectSave = saveToSystem;
			s_projectOffset = getCoordinateSystemOffset;
		}

		// ---- attribute type names (MelroBex.Handlers.AttributeType numbers) ----
		static readonly string[] s_attributeTypes = { "unknown", "pen", "layer", "line", "fill", "sandwich", "surface_material", "city", "layer_combination", "zone_category", "font", "profile", "pen_table", "dimension_preference", "building_material", "texture", "story", "object" };

		public static string AttributeTypeToString(int attributeType) => attributeType >= 0 && attributeType < s_attributeTypes.Length ? s_attributeTypes[attributeType] : "unknown";

		public static int AttributeTypeFromString(string attributeType)
		{
			int i = Array.FindIndex(s_attributeTypes, n => string.Equals(n, attributeType, StringComparison.OrdinalIgnoreCase));
			return i < 0 ? 0 : i;
		}
	}
}
