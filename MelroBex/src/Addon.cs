/*
 * Connects a native add-on core, reached through SolveriaCommon calls, to managed virtual hooks
 * that subclasses override. The Addon constructor builds delegates that forward native callbacks
 * to those hooks and registers the project settings callbacks. It then creates the native object
 * whose handle m_Impl is released in DoDispose. InitServer runs afterwards: it asks subclasses for
 * status, attribute and custom data handlers, registers wrappers only for the ones that are
 * non-null, and starts the server last. The completion callback classes send asynchronous results
 * back to native code by completable id, and their finalizer sends -9 for any callback left
 * uncompleted.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using static MelroBex.SolveriaCommon;
using MelroBex.Handlers;
using MelroBex.UserData;

namespace MelroBex
{
	/// <summary>
	/// Enum-like base class: each instance adds itself, as it is constructed, to a static map keyed
	/// first by the runtime type's full name and then by index. A second instance of the same type
	/// with an equal index makes Dictionary.Add throw ArgumentException.
	/// </summary>
	public class AdvancedEnum
   {
		protected AdvancedEnum(int index, string name)
		{
			this.index = index;
			this.name = name;
			// GetType() gives the most derived type, so each subclass gets its own inner map;
			// AddonCommand entries go under "MelroBex.Addon+AddonCommand", with '+' marking the
			// nested type.
			var type = GetType().FullName;
			if (!values.ContainsKey(type))
			{
				values.Add(type, new Dictionary<int, AdvancedEnum>());
			}

			values[type].Add(index, this);
		}

		protected int index;
		protected string name;
		/// <summary>
		/// Dereferences value, so converting a null reference to int throws NullReferenceException,
		/// while the string conversion below returns null instead.
		/// </summary>
		public static implicit operator int(AdvancedEnum value) { return value.index; }
		public override string ToString() { return name; }
		public static implicit operator string(AdvancedEnum value) { return (value != null) ? value.ToString() : null; }

		/// <summary>
		/// enumType must be the full type name as registered, and name is compared with ordinal
		/// equality in a linear scan. For example, ("MelroBex.Addon+AddonCommand", "Reports")
		/// returns KBimTool_Reports. An unknown type or an absent name both end in the generic
		/// exception below.
		/// </summary>
		public static AdvancedEnum FromName(string enumType, string name)
		{
			IDictionary<int, AdvancedEnum> dict;
			if (values.TryGetValue(enumType, out dict))
			{
				foreach (var val in dict.Values)
				{
					if (val.name == name) return val;
				}
			}

			throw new Exception("No such item");
		}

		/// <summary>
		/// One registry shared by every AdvancedEnum subclass; entries are only ever added, never
		/// removed.
		/// </summary>
		protected static readonly IDictionary<string,IDictionary<int, AdvancedEnum>> values = new Dictionary<string, IDictionary<int, AdvancedEnum>>();
	}

	/// <summary>
	/// The doubles are laid out in declaration order with no padding, 24 bytes in all, so the
	/// struct can be marshaled as the out parameter of wrapGetCoordinateSystemOffset.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Pack = 1, CharSet = CharSet.Unicode)]
	public struct TPoint3D
	{
		public readonly double x;
		public readonly double y;
		public readonly double z;

		/// <summary>
		/// Internal, so outside code gets only default(TPoint3D), which is (0, 0, 0).
		/// </summary>
		internal TPoint3D(double x = 0d, double y = 0d, double z = 0d)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
	}

	public class Addon : HTTPServer
	{
		/// <summary>
		/// The private constructor means the static fields below are the only instances; their
		/// implicit int value is the id that ExecuteAddonCommand passes on.
		/// </summary>
		public class AddonCommand : AdvancedEnum
		{
			private AddonCommand(int aValue, string aName) : base(aValue, aName) {}

			public static readonly AddonCommand KBimTool_Materials				 = new AddonCommand(0x2CE209, "Materials");
			public static readonly AddonCommand KBimTool_RALs				       = new AddonCommand(0x0F0535, "RALs");
			public static readonly AddonCommand KBimTool_Sandwiches					 = new AddonCommand(0x6D4F63, "Sandwiches");
			public static readonly AddonCommand KBimTool_Objects						 = new AddonCommand(0x16363ED, "Objects");
			public static readonly AddonCommand KBimTool_Cadastre					   = new AddonCommand(0x7C0ABF, "Cadastre");
			public static readonly AddonCommand KBimTool_CADDetails					 = new AddonCommand(0x0741DC, "CAD Details");
			public static readonly AddonCommand KBimTool_Settings						 = new AddonCommand(0x71C810, "Settings");
			public static readonly AddonCommand KBimTool_WindLoad						 = new AddonCommand(0x2BB9A13, "Wind Load");
            public static readonly AddonCommand KBimTool_DimensionRound              = new AddonCommand(0x0CD741, "Dimension Round");
            public static readonly AddonCommand KBimTool_DimensionCancelRound        = new AddonCommand(0x0CD742, "Dimension Round Cancel");
            public static readonly AddonCommand KBimTool_DataVerification            = new AddonCommand(0x0CD743, "Data Verification");
            public static readonly AddonCommand KBimTool_Reports                     = new AddonCommand(0x0CD744, "Reports");
        } // AddonCommand

		/// <summary>
		/// d_showApproval casts the result to int, so native code receives 0, 1 or 2; 0 is what the
		/// default OnApproval returns.
		/// </summary>
		public enum ApprovalResult
		{
			EUseDefaultDialog = 0,
			EApproved,
			EDisapproved
		}

		/// <summary>
		/// Every delegate is stored in a field, which keeps it reachable by the garbage collector
		/// for as long as native code may call it.
		/// </summary>
		public Addon(bool aExecuteRequestsInMainThread, bool aProcessDownloadInMainThread, int aPeriodicCheckIntervalS, BTVersion version, string configFile = null) : base(IntPtr.Zero)
		{
			// A null configFile is passed as an empty string.
			SolveriaCommon.Config_Initialize(configFile ?? "");
			addonHandlers = new List<AddonHandlerBase>();
			d_processComplete = () => { ProcessCompleted(); };
			d_getCredentials = (aResourceURI, aIsProxy, aRealm, aLastError, aStringsCompletable) =>
			{
				GetCredentialsForRealm(aResourceURI, aIsProxy, aRealm, aLastError, new StringsCompletedCallback(aStringsCompletable));
			};
			d_processFiles = (aPath, aStringCompletable) =>
			{
				ProcessFilesOfDirectory(aPath, new StringCompletedCallback(aStringCompletable));
			};
			d_handleCustomMessage = (aCommand, paramh, aParaml) => { return HandleCustomUserMessage(aCommand, paramh, aParaml);};
			// Native error reports are rethrown as BTException on whichever thread invoked the
			// handler.
			d_exceptionHandler = (aMessage, aCode, backtrace) => { throw new BTException(aMessage, aCode, backtrace);};
			d_handleFinished = () => { return AddonFinished(); };
			// The command delegate is kept in d_pwHandleCommand before it is returned; when the
			// subclass creates no window, native code gets null.
			d_initProgressWindow = (aMainWindowHandle) => { progressWindow = CreateProgressWindow(aMainWindowHandle);
				if( progressWindow != null)
				{
					d_pwHandleCommand = (aWindow, aCommand) => { return progressWindow.HandleCommand(aWindow, aCommand);};
					return d_pwHandleCommand;
				}
				return null;
			};
			// Native code passes (text, title), but the virtual hooks take (title, text), so the
			// arguments are swapped here and in d_showAlert.
			d_showApproval = (text, title) => { return (int)OnApproval(title, text);};
			d_showAlert = (text, title) => { return OnAlert(title, text);};
			d_showWarning = (text) => { return OnWarning(text);};
			d_doEvents = () => { return OnDoEvents();};

			SolveriaCommon.RegisterExceptionHandler(d_exceptionHandler);

			// CreateProjectSettings may be overridden to return null, which is why each settings
			// delegate below checks for null and then reports -1 or false.
			projectSettings = CreateProjectSettings();
			d_psSyncFromSystem = (aCompletable) =>
			{
				JsonCompletedCallback pCallback = new JsonCompletedCallback(aCompletable);
				if (projectSettings == null)
					pCallback.Completed(-1);
				else
					projectSettings.ReadSystemProperties(pCallback);
			};
			d_psSaveToSystem = (properties, aCompletable) =>
			{
				IntCompletedCallback pCallback = new IntCompletedCallback(aCompletable);
				if (projectSettings == null)
					pCallback.Completed(-1);
				else
					projectSettings.WriteSystemProperties(JObject.Parse(properties), pCallback);
			};
			d_psGetCoordinateSystemOffset = wrapGetCoordinateSystemOffset;

			SolveriaCommon.InitProjectSettings(d_psSyncFromSystem, d_psSaveToSystem, d_psGetCoordinateSystemOffset);
				
			// The native object is created last, after every delegate it receives has been built.
			m_Impl = SolveriaCommon.AddonBase_Create(aExecuteRequestsInMainThread, aProcessDownloadInMainThread, aPeriodicCheckIntervalS, version,  d_processComplete, d_getCredentials, d_processFiles, d_handleCustomMessage, d_handleFinished, d_initProgressWindow, d_showApproval, d_showAlert, d_showWarning, d_doEvents );
		}
		/// <summary>
		/// With no project settings, reports failure and sets point to the origin (0, 0, 0).
		/// </summary>
		private bool wrapGetCoordinateSystemOffset(out TPoint3D point)
		{
			if (projectSettings == null)
				{ point = new TPoint3D(); return false; }
			return projectSettings.GetCoordinateSystemOffset(out point );
		}

		/// <summary>
		/// Zeroing m_Impl after deletion makes a second dispose do nothing.
		/// </summary>
		protected override void DoDispose()
		{
			if(m_Impl != IntPtr.Zero)
			{
				SolveriaCommon.AddonBase_Delete(m_Impl);
				m_Impl = IntPtr.Zero;
			}
		}

		protected void InitAddon(IntPtr aAddonServerWindow, string aAddonSoftware, string aBrand, bool aHideOnClose) { SolveriaCommon.AddonBase_InitAddon(GetImpl(), aAddonServerWindow, aAddonSoftware, aBrand, aHideOnClose); }

		/// <summary>
		/// Registration order is status, requests, extra handlers, attributes and custom data, with
		/// the server started only once all of them are in place.
		/// </summary>
		protected void InitServer(int aPort = 24000, int aPortRange = 100)
		{
			statusHandler = InitStatusHandler();
			if (statusHandler != null)
			{
				d_getSelection = wrapGetSelection;
				d_getPens = wrapGetPens;
				d_getAddonInfo = wrapGetAddonInfo;
				d_getLocalizationInfo = wrapGetLocalizationInfo;
				d_reloadLocalizations = () => { statusHandler.ReloadLocalizations(); };
				// When the handler reports selection or pens as unsupported, null is registered in
				// place of that wrapper.
				SolveriaCommon.AddonBase_RegisterStatusHandler(GetImpl(), statusHandler.IsSelectionSupported() ? d_getSelection : null, statusHandler.IsPensSupported() ? d_getPens : null, d_getAddonInfo, d_getLocalizationInfo, d_reloadLocalizations);
			}

			baseHandlers = InitRequestsHandler();
			// The list created in the constructor is passed by ref, so subclasses can add to it or
			// replace it.
			InitHandlers(ref addonHandlers);

			attributeHandler = InitAttributeHandler();
			if (attributeHandler != null)
			{
				d_getSupportedAttributes = () =>
				{
					int mask = 0;
					foreach (AttributeType type in attributeHandler.GetSupportedAttributes())
					{
						// AttributeType values map to bits starting at 1: value 1 sets bit 0 and
						// value 3 sets 1<<2 = 4, so the types {1, 3} give a mask of 5.
						mask |= 1 << ((int)type - 1);
					}
					return mask;
				};
				d_handleAttribute = wrapHandleAttribute;
				d_handleAttributes = wrapHandleAttributes;
				d_handleSetAttribute = (aAttributeType, attributeId, aSerializedJson) =>
				{
					try
					{
						JObject obj = JObject.Parse(aSerializedJson);
						attributeHandler.HandleSetAttribute((AttributeType)aAttributeType, attributeId, obj);
					}
					catch (System.Exception ex)
					{
						// The JSON parameter is by value, so the error goes back as the code: the HResult, or -5 if that is 0.
						return ex.HResult != 0 ? ex.HResult : -5;
					}
					return 0;
				};
				// userData wraps the native output pointer, and the handler gets it by ref so it
				// can fill it in or replace it.
				d_getAttributeUserData = (aAttributeType, attributeId, aOutUserData) =>
				{
					try
					{
						SolveriaUserData userData = new SolveriaUserData(aOutUserData);
						attributeHandler.GetAttributeUserData((AttributeType)aAttributeType, attributeId, ref userData);
					}
					catch (System.Exception ex)
					{
						return ex.HResult != 0 ? ex.HResult : -5;
					}
					return 0;
				};
				// Same pattern as the getter, but the handler receives the wrapper by value to
				// read from.
				d_setAttributeUserData = (aAttributeType, attributeId, aOutUserData) =>
				{
					try
					{
						SolveriaUserData userData = new SolveriaUserData(aOutUserData);
						attributeHandler.SetAttributeUserData((AttributeType)aAttributeType, attributeId, userData);
					}
					catch (System.Exception ex)
					{
						return ex.HResult != 0 ? ex.HResult : -5;
					}
					return 0;
				};
				SolveriaCommon.AddonBase_RegisterAttributeHandler(m_Impl, d_handleAttribute, d_handleSetAttribute, d_handleAttributes, d_getSupportedAttributes, d_getAttributeUserData, d_setAttributeUserData);
			}

			customDataHandler = InitCustomDataHandler();
			if (customDataHandler != null)
			{
				// Each native request handle is wrapped in a fresh HTTPRequestCallback before it
				// reaches the handler.
				d_customDataHandlerAddonData = (aRequest, aType, aModule, aDataToSet, aDataLength) =>
				{
					return customDataHandler.HandleAddonData(new HTTPRequestCallback(aRequest), aType, aModule, aDataToSet, aDataLength);
				};
				d_customDataHandlerProjectData = (aRequest, aType, aModule, aDataToSet, aDataLength) =>
				{
					return customDataHandler.HandleProjectData(new HTTPRequestCallback(aRequest), aType, aModule, aDataToSet, aDataLength);
				};
				SolveriaCommon.AddonBase_RegisterCustomDataHandler(m_Impl, d_customDataHandlerProjectData, d_customDataHandlerAddonData);
			}

			SolveriaCommon.AddonBase_InitServer(GetImpl(), aPort, aPortRange);
		}
		
		protected virtual void ProcessCompleted() {}
		/// <summary>
		/// By default, credential requests complete at once with code -1.
		/// </summary>
		protected virtual void GetCredentialsForRealm(string aResourceURI, bool aIsProxy, string aRealm, int aLastError, StringsCompletedCallback aCallback)
		{
			aCallback.Completed(-1);
		}
		/// <summary>
		/// By default, this completes with code 0 and an empty string through
		/// StringCompletedCallback.Completed(int).
		/// </summary>
		protected virtual void ProcessFilesOfDirectory(string aPath, StringCompletedCallback aCallback)
		{
			aCallback.Completed(0);
		}

		/// <summary>
		/// -10000 is returned whenever a subclass does not override this hook.
		/// </summary>
		protected virtual int HandleCustomUserMessage(int aCommand, int paramh, IntPtr aParaml) {return -10000;}
		/// <summary>
		/// Each Init hook returning null skips registration of that handler in InitServer.
		/// </summary>
		protected virtual StatusHandler InitStatusHandler() { return null; }
		protected virtual RequestsHandler InitRequestsHandler() { return null; }
		protected virtual IAttributeHandler InitAttributeHandler() { return null; }
		protected virtual CustomDataHandler InitCustomDataHandler() { return null; }
		protected virtual void InitHandlers(ref List<AddonHandlerBase> handlers) {}

		/// <summary>
		/// These are assigned in InitServer rather than the constructor, so they are not readonly;
		/// like the fields below, they keep the registered delegates reachable.
		/// </summary>
		private StatusHandler_DoGetSelection d_getSelection;
		private StatusHandler_DoGetPens d_getPens;
		private StatusHandler_DoGetAddonInfo d_getAddonInfo;
		private StatusHandler_DoGetLocalizationInfo d_getLocalizationInfo;
		private StatusHandler_ReloadLocalizations d_reloadLocalizations;
		private AttributeHandler_GetSupportedAttributes d_getSupportedAttributes;
		private AttributeHandler_GetAttributeUserData d_getAttributeUserData;
		private AttributeHandler_HandleAttribute d_handleAttribute;
		private AttributeHandler_HandleAttributes d_handleAttributes;
		private AttributeHandler_HandleSetAttribute d_handleSetAttribute;
		private AttributeHandler_SetAttributeUserData d_setAttributeUserData;

		private StatusHandler statusHandler;
		private ProgressWindow progressWindow;
		private ProjectSettings projectSettings;
		private RequestsHandler baseHandlers;
		private List<AddonHandlerBase> addonHandlers;
		private IAttributeHandler attributeHandler;
		private CustomDataHandler customDataHandler;
		private readonly AddonBaseCB_ProcessCompleted d_processComplete;
		private readonly AddonBaseCB_GetCredentialsForRealm d_getCredentials;
		private readonly AddonBaseCB_ProcessFilesOfDirectory d_processFiles;
		private readonly AddonBaseCB_HandleCustomUserMessage d_handleCustomMessage;
		private readonly AddonBaseCB_InitProgressWindow d_initProgressWindow;
		private readonly AddonBaseCB_Finished d_handleFinished;
		private readonly AddonBaseCB_ShowApproval d_showApproval;
		private readonly AddonBaseCB_ShowAlert d_showAlert;
		private readonly AddonBaseCB_ShowWarning d_showWarning;
		private readonly AddonBaseCB_DoEvents d_doEvents;
		private readonly ProjectSettings_SyncFromSystem d_psSyncFromSystem;
		private readonly ProjectSettings_SaveToSystem d_psSaveToSystem;
		private readonly ProjectSettings_GetCoordinateSystemOffset d_psGetCoordinateSystemOffset;
		private CustomDataHandler_HandleProjectData d_customDataHandlerProjectData;
		private CustomDataHandler_HandleAddonData d_customDataHandlerAddonData;
		private ProgressWindowHandler_HandleCommand d_pwHandleCommand;
		private readonly Exception_Handler d_exceptionHandler;

	/////////////////////////////////////////
	// Private wrappers
	private int wrapHandleAttribute(int aAttributeType, string attributeId, int aProperties, ref string aSerializedJson)
	{
		// On failure, this writes an error object instead of the result, such as
		// {"message":...,"stack_trace":...,"error":HResult}, and still returns 0. The caller finds
		// the error in the JSON rather than in the return code.
		try
		{
			JObject obj;
			attributeHandler.HandleAttribute((AttributeType)aAttributeType, attributeId,
			(AttributeProperty)aProperties, out obj);
			// If the handler leaves obj null, the NullReferenceException thrown here is caught and
			// also becomes error JSON.
			aSerializedJson = obj.ToString(Formatting.None);
		}
		catch (System.Exception ex)
		{
			// Takes the inner exception's stack trace when there is one, otherwise the outer one.
			aSerializedJson = new JObject {["message"] = ex.Message, ["stack_trace"] = ex.InnerException != null ? ex.InnerException.StackTrace : ex.StackTrace, ["error"] = ex.HResult}.ToString(Formatting.None);
		}

		return 0;
	}
	
	/// <summary>
	/// Builds the same error JSON as wrapHandleAttribute, but also returns the HResult, or -5 when
	/// that is 0.
	/// </summary>
	private int wrapHandleAttributes(int aAttributeType, int aProperties, ref string aSerializedJson)
	{
		try
		{
			JObject obj;
			attributeHandler.HandleAttributes((AttributeType) aAttributeType, (AttributeProperty) aProperties,
				out obj);
			aSerializedJson = obj.ToString(Formatting.None);
		}
		catch (System.Exception ex)
		{
			aSerializedJson = new JObject {["message"] = ex.Message, ["stack_trace"] = ex.InnerException != null ? ex.InnerException.StackTrace : ex.StackTrace, ["error"] = ex.HResult}.ToString(Formatting.None);
			return ex.HResult != 0 ? ex.HResult : -5;
		}

		return 0;
	}
	
	/// <summary>
	/// The incoming string must be a JSON object, which the handler edits in place and which is
	/// then written back in compact form. A parse error is not caught here and reaches the caller.
	/// </summary>
	private bool wrapGetSelection(ref string aOutputValue)
	{
		JObject obj = JObject.Parse(aOutputValue);
		bool result = statusHandler.GetSelection(ref obj);
		aOutputValue = obj.ToString(Formatting.None);
		return result;
	}
	
	/// <summary>
	/// Same parse, edit and serialize pattern as wrapGetSelection.
	/// </summary>
	private bool wrapGetPens(ref string aOutputValue)
	{
		JObject obj = JObject.Parse(aOutputValue);
		bool result = statusHandler.GetPens(ref obj);
		aOutputValue = obj.ToString(Formatting.None);
		return result;
	}

	private bool wrapGetAddonInfo(ref string aOutputValue)
	{
		JObject obj = JObject.Parse(aOutputValue);
		bool result = statusHandler.GetAddonInfo(ref obj);
		aOutputValue = obj.ToString(Formatting.None);
		return result;
	}
	
	private bool wrapGetLocalizationInfo(ref string aOutputValue)
	{
		JObject obj = JObject.Parse(aOutputValue);
		bool result = statusHandler.GetLocalizationInfo(ref obj);
		aOutputValue = obj.ToString(Formatting.None);
		return result;
	}

	/////////////////////////////////////////
	// API Interface methods

	public void ExecuteAddonCommand(AddonCommand aCommandID) { SolveriaCommon.AddonBase_ExecuteAddonCommand(GetImpl(), aCommandID); }

	/// <summary>
	/// The title is passed as an int here, unlike the string title that the OnAlert hook receives.
	/// </summary>
	public void ShowAlert(int aTitle, string aText) { SolveriaCommon.AddonBase_ShowAlert(GetImpl(), aTitle, aText); }

	public void ShowWarning(string aText) { SolveriaCommon.AddonBase_ShowWarning(GetImpl(), aText); }

	public void ShowCefWindow() { SolveriaCommon.AddonBase_ShowCefWindow(GetImpl()); }
	
	public void CloseCefWindow() { SolveriaCommon.AddonBase_CloseCefWindow(GetImpl()); }
	
	public void TestNetworkConnectivity(string aURL) { SolveriaCommon.AddonBase_TestNetworkConnectivity(GetImpl(), aURL); }

	public void SelectionChanged(IntPtr aData) { SolveriaCommon.AddonBase_SelectionChanged(GetImpl(), aData); }

	public void ProjectSettingsChanged(bool aPossibly)  { SolveriaCommon.AddonBase_ProjectSettingsChanged(GetImpl(), aPossibly); }

	public void ProjectOpened() { SolveriaCommon.AddonBase_ProjectOpened(GetImpl()); }

	public void ProjectClosed() { SolveriaCommon.AddonBase_ProjectClosed(GetImpl()); }

	public string GetUID() { return SolveriaCommon.AddonBase_GetUID(GetImpl()); }
	/// <summary>
	/// Returned to native code through d_handleFinished.
	/// </summary>
	protected virtual bool AddonFinished() { return true; }

	protected virtual MelroBex.ProgressWindow CreateProgressWindow(IntPtr mainWindow) { return null; }

	/// <summary>
	/// The default settings store is ProjectSettingsMemory, so the null checks in the constructor
	/// only matter for overrides.
	/// </summary>
	protected virtual ProjectSettings CreateProjectSettings() { return new ProjectSettingsMemory(); }
	/// <summary>
	/// These defaults are returned unchanged to native code through the show and DoEvents
	/// delegates.
	/// </summary>
	protected virtual ApprovalResult OnApproval(string aTitle, string aText) { return ApprovalResult.EUseDefaultDialog;}
	protected virtual bool OnAlert(string aTitle, string aText) { return false; }
	protected virtual bool OnWarning(string aText) { return false; }
	protected virtual bool OnDoEvents() { return false; }
    }

	/// <summary>
	/// Holds a native completable id; every Completed call forwards a code for that id and marks
	/// the callback done.
	/// </summary>
	public class IntCompletedCallback
	{
		public bool IsCompleted { get; protected set; }
		protected readonly int iCompletableId;

		public IntCompletedCallback(int aCompletableId)
		{
			iCompletableId = aCompletableId;
			IsCompleted = false;
		}

		/// <summary>
		/// Runs on the finalizer thread whenever the garbage collector gets to it, so the -9 for an
		/// abandoned callback arrives at no fixed time. Because subclasses override Completed(int),
		/// it goes through their forms with empty results.
		/// </summary>
		~IntCompletedCallback()
		{
			if (!IsCompleted)
			{
				Completed(-9);
			}
		}

		public virtual void Completed(int aCode)
		{
			SolveriaCommon.CompleteCallback_Int(iCompletableId, aCode);
			// The flag is set only after the native call returns, so if that call throws, the
			// finalizer still sends -9 later.
			IsCompleted = true;
		}
	}

	public class StringCompletedCallback : IntCompletedCallback
	{
		public StringCompletedCallback(int aCompletableId) : base(aCompletableId)
		{
		}
		
		/// <summary>
		/// Routes code-only completions, including the finalizer's -9, through the string form with
		/// an empty result.
		/// </summary>
		public override void Completed(int aCode)
		{
				Completed("", aCode);
		}

		public void Completed(String aResult, int aCode = 0)
		{
			SolveriaCommon.CompleteCallback_String(iCompletableId, aCode, aResult);
			IsCompleted = true;
		}
	}

	public class JsonCompletedCallback : IntCompletedCallback
	{
		public JsonCompletedCallback(int aCompletableId) : base(aCompletableId)
		{
		}

		/// <summary>
		/// A code-only completion sends an empty object, serialized as "{}".
		/// </summary>
		public override void Completed(int aCode)
		{
				Completed(new JObject(), aCode);
		}

		public void Completed(JObject aResult, int aCode = 0)
		{
			// A null result is also sent as "{}", so native code always receives a JSON object.
			SolveriaCommon.CompleteCallback_String(iCompletableId, aCode, aResult == null ? "{}" : aResult.ToString(Formatting.None));
			IsCompleted = true;
		}
	}

	public class StringsCompletedCallback : IntCompletedCallback
	{
		public StringsCompletedCallback(int aCompletableId) : base(aCompletableId)
		{
		}
		
		/// <summary>
		/// Sends two empty strings along with the code.
		/// </summary>
		public override void Completed(int aCode)
		{
				Completed("", "", aCode);
		}

		public void Completed(String aResult1, String aResult2, int aCode = 0)
		{
			SolveriaCommon.CompleteCallback_Strings(iCompletableId, aCode, aResult1, aResult2);
			IsCompleted = true;
		}
	}
}
