/*
 * Wraps a native XML parser. Parse loads a file and returns the native status code, and
 * GetUserData fills a new, owned SolveriaUserData from the data at a path.
 */
using System;
using System.Collections.Generic;

using MelroBex.UserData;

namespace MelroBex
{
	public class XMLParser : IDisposable
	{
		private IntPtr m_Impl;

		public XMLParser()
		{
			m_Impl = SolveriaCommon.CMaterialXMLParser_Create();
		}

		~XMLParser()
		{
			DoDispose();
		}

		/// <summary>
		/// Zeroing the handle makes a repeated call, from Dispose or the finalizer, do nothing.
		/// </summary>
		private void DoDispose()
		{
			if (m_Impl != IntPtr.Zero)
			{
				SolveriaCommon.CMaterialXMLParser_Delete(m_Impl);
				m_Impl = IntPtr.Zero;
			}
		}

		public void Dispose()
		{
			DoDispose();
			GC.SuppressFinalize(this);
		}

		public int Parse(string file)
		{
			return SolveriaCommon.CMaterialXMLParser_Parse(m_Impl, file);
		}

		public SolveriaUserData GetUserData(string path)
		{
			var ud = new SolveriaUserData();
			// Native code fills ud's own handle directly; a false result becomes
			// KeyNotFoundException naming the path.
			if (!SolveriaCommon.CMaterialXMLParser_GetUserData(m_Impl, path, ud.m_impl))
			{
				throw new KeyNotFoundException("Desired path: " + path + ", not found in the document");
			}
			return ud;
		}
	}

}
