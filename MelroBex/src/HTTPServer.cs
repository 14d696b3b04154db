/*
 * Wraps a native HTTP server handle and bridges managed request handlers to native callbacks. Each
 * public call reaches the handle through GetImpl, which throws ObjectDisposedException once the
 * handle is released. For every native request, a handler's delegate builds an HTTPRequest and an
 * HTTPRequestCallback.
 */
using MelroBex.Handlers;
using System;
using System.Collections.Generic;

namespace MelroBex
{

	public class HTTPServer : IDisposable
	{
		protected IntPtr m_Impl;
		/// <summary>
		/// Holds one delegate per handler so the garbage collector does not reclaim a delegate that
		/// native code may still call; registering the same handler at another address reuses its
		/// delegate.
		/// </summary>
		Dictionary<IHTTPRequestHandler, SolveriaCommon.HTTPServer_RequestCallback> m_cbMap;

		/// <summary>
		/// Lets a derived class supply a native instance it created itself.
		/// </summary>
		protected HTTPServer(IntPtr aChildInstance)
		{
			m_Impl = aChildInstance;
			m_cbMap = new Dictionary<IHTTPRequestHandler, SolveriaCommon.HTTPServer_RequestCallback>();
		}

		public HTTPServer(string aServerName)
		{
			m_Impl = SolveriaCommon.HTTPServer_Create(aServerName);
			m_cbMap = new Dictionary<IHTTPRequestHandler, SolveriaCommon.HTTPServer_RequestCallback>();
		}

		~HTTPServer()
		{
			DoDispose();
		}

		public void StartServer(int aPort = 0, int aRange = 0) => SolveriaCommon.HTTPServer_StartServer(GetImpl(), aPort, aRange);
		/// <summary>
		/// The handle is checked first, so after disposal this returns false instead of throwing.
		/// </summary>
		public bool IsRunning() => m_Impl != IntPtr.Zero && SolveriaCommon.HTTPServer_IsRunning(GetImpl());
		public void StopServer() => SolveriaCommon.HTTPServer_StopServer(GetImpl());
		public int GetPort() => SolveriaCommon.HTTPServer_GetPort(GetImpl());
		public void SetServerName(string aServerName) => SolveriaCommon.HTTPServer_SetServerName(GetImpl(), aServerName);
		public string GetServerName() => SolveriaCommon.HTTPServer_GetServerName(GetImpl());

		public void RegisterRequestHandler(IHTTPRequestHandler aHandler, string aAddress)
		{
			if (!m_cbMap.ContainsKey(aHandler))
			{
				m_cbMap.Add(aHandler, (request, callbackId) =>
				{
					var cb = new HTTPRequestCallback(callbackId);
					aHandler.HandleRequest(new HTTPRequest(request), cb);
				});
			}
			SolveriaCommon.HTTPServer_RegisterRequestHandler(GetImpl(), m_cbMap[aHandler], aAddress);
		}

		public void Dispose()
		{
			DoDispose();
			GC.SuppressFinalize(this);
		}

		protected virtual void DoDispose()
		{
			// Zeroing the handle makes a repeated call do nothing.
			if (m_Impl != IntPtr.Zero)
			{
				SolveriaCommon.HTTPServer_Delete(m_Impl);
				m_Impl = IntPtr.Zero;
			}
		}

		protected void CheckState()
		{
			if (m_Impl == IntPtr.Zero)
				throw new ObjectDisposedException(GetType().Name);
		}

		protected IntPtr GetImpl()
		{
			CheckState();
			return m_Impl;
		}
	}

}
