// Stands in for the add-in core's native library behind MelroBex.SolveriaCommon (it can't be had): the delegate
// and struct types of its interface, the handle table that hands out the opaque IntPtr handles, error reporting
// through the registered exception handler, and the completable ids that managed code answers later.
using System;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		/// <summary>
		/// Emulates the native interface's plumbing. Object handles and XML-element handles are
		/// drawn from one shared counter, so the two kinds never share a number. An element is held
		/// weakly and keeps the same handle only while it is alive. Deref and Element report a bad
		/// handle through Fail, which calls the registered handler and then throws BTException. A
		/// completable id runs its callback only on the first Complete* call for it, and any
		/// exception from that callback is swallowed.
		/// </summary>
		public delegate void HTTPServer_RequestCallback(IntPtr request, int callbackId);
		public delegate void Exception_Handler(string message, int code, string backtrace);
		public delegate void AddonBaseCB_ProcessCompleted();
		public delegate void AddonBaseCB_GetCredentialsForRealm(string resourceURI, bool isProxy, string realm, int lastError, int stringsCompletableId);
		public delegate void AddonBaseCB_ProcessFilesOfDirectory(string path, int stringCompletableId);
		public delegate int AddonBaseCB_HandleCustomUserMessage(int command, int paramh, IntPtr paraml);
		public delegate bool AddonBaseCB_Finished();
		public delegate ProgressWindowHandler_HandleCommand AddonBaseCB_InitProgressWindow(IntPtr mainWindowHandle);
		public delegate int ProgressWindowHandler_HandleCommand(ProgressWindowInfo info, int command);
		public delegate int AddonBaseCB_ShowApproval(string text, string title);
		public delegate bool AddonBaseCB_ShowAlert(string text, string title);
		public delegate bool AddonBaseCB_ShowWarning(string text);
		public delegate bool AddonBaseCB_DoEvents();
		public delegate void ProjectSettings_SyncFromSystem(int jsonCompletableId);
		public delegate void ProjectSettings_SaveToSystem(string propertiesJson, int intCompletableId);
		public delegate bool ProjectSettings_GetCoordinateSystemOffset(out TPoint3D offset);
		public delegate bool StatusHandler_DoGetSelection(ref string json);
		public delegate bool StatusHandler_DoGetPens(ref string json);
		public delegate bool StatusHandler_DoGetAddonInfo(ref string json);
		public delegate bool StatusHandler_DoGetLocalizationInfo(ref string json);
		public delegate void StatusHandler_ReloadLocalizations();
		public delegate int AttributeHandler_GetSupportedAttributes();
		public delegate int AttributeHandler_HandleAttribute(int attributeType, string attributeId, int properties, ref string json);
		public delegate int AttributeHandler_HandleAttributes(int attributeType, int properties, ref string json);
		public delegate int AttributeHandler_HandleSetAttribute(int attributeType, string attributeId, string json);
		public delegate int AttributeHandler_GetAttributeUserData(int attributeType, string attributeId, IntPtr userData);
		public delegate int AttributeHandler_SetAttributeUserData(int attributeType, string attributeId, IntPtr userData);
		public delegate bool CustomDataHandler_HandleAddonData(int httpRequestId, string type, string module, byte[] dataToSet, int dataLength);
		public delegate bool CustomDataHandler_HandleProjectData(int httpRequestId, string type, string module, byte[] dataToSet, int dataLength);

		public struct LangInfo
		{
			public string iShortCode;
			public string iFullCode;
			public string iDisplayName;
			public int iWindowsId;
			public string iOSXId;
		}

		// ---- handles: a counter mapped to the object; XML elements keep one id each while they live ----
		static long s_lastHandle;
		static readonly ConcurrentDictionary<long, object> s_handles = new ConcurrentDictionary<long, object>();
		static readonly ConditionalWeakTable<XElement, object> s_elementIds = new ConditionalWeakTable<XElement, object>();
		static readonly ConcurrentDictionary<long, WeakReference<XElement>> s_elements = new ConcurrentDictionary<long, WeakReference<XElement>>();

		internal static IntPtr NewHandle(object o)
		{
			long h = Interlocked.Increment(ref s_lastHandle);
			s_handles[h] = o;
			return new IntPtr(h);
		}

		internal static T Deref<T>(IntPtr h) where T : class
		{
			object o = null;
			if (h == IntPtr.Zero || !s_handles.TryGetValue(h.ToInt64(), out o) || !(o is T))
				Fail("Invalid or released handle of " + typeof(T).Name, -2);
			return (T)o;
		}

		internal static void FreeHandle(IntPtr h)
		{
			object o;
			if (h != IntPtr.Zero)
				s_handles.TryRemove(h.ToInt64(), out o);
		}

		internal static IntPtr ElementHandle(XElement e)
		{
			if (e == null)
				return IntPtr.Zero;
			long id = (long)s_elementIds.GetValue(e, x =>
			{
				long n = Interlocked.Increment(ref s_lastHandle);
				s_elements[n] = new WeakReference<XElement>(x);
				return n;
			});
			return new IntPtr(id);
		}

		internal static XElement Element(IntPtr h)
		{
			WeakReference<XElement> w;
			XElement e;
			if (h == IntPtr.Zero || !s_elements.TryGetValue(h.ToInt64(), out w) || !w.TryGetTarget(out e))
			{
				Fail("Invalid XML element handle", -2);
				return null;
			}
			return e;
		}

		// ---- errors: the registered handler throws BTException at the call site ----
		static Exception_Handler s_exceptionHandler;

		public static void RegisterExceptionHandler(Exception_Handler handler)
		{
			s_exceptionHandler = handler;
		}

		internal static void Fail(string message, int code)
		{
			s_exceptionHandler?.Invoke(message, code, Environment.StackTrace);
			throw new BTException(message, code, Environment.StackTrace);
		}

		// ---- completables: an id answered once, from any thread; unknown or finished ids are ignored ----
		static readonly ConcurrentDictionary<int, Action<int, string, string>> s_completables = new ConcurrentDictionary<int, Action<int, string, string>>();
		static int s_lastCompletable;

		internal static int NewCompletable(Action<int, string, string> onCompleted)
		{
			int id = Interlocked.Increment(ref s_lastCompletable);
			s_completables[id] = onCompleted;
			return id;
		}

		static void Complete(int id, int code, string r1, string r2)
		{
			Action<int, string, string> done;
			if (!s_completables.TryRemove(id, out done))
				return;
			try { done(code, r1, r2); }
			catch (Exception) { }
		}

		public static void CompleteCallback_Int(int completableId, int code) => Complete(completableId, code, null, null);
		public static void CompleteCallback_String(int completableId, int code, string result) => Complete(completableId, code, result, null);
		public static void CompleteCallback_Strings(int completableId, int code, string result1, string result2) => Complete(completableId, code, result1, result2);
	}
}
