/*
 * Wraps a native request handle passed in by the server and reads the method, URI and body through
 * SolveriaCommon on demand.
 */
using System;
using System.Text;

namespace MelroBex
{
	public class HTTPRequest
	{
		private readonly IntPtr m_hdl;
		/// <summary>
		/// Cached after the first GetUri call, so the native URI is read and parsed only once.
		/// </summary>
		private Uri uri;

		internal HTTPRequest( IntPtr aNativeHdl )
		{
			m_hdl = aNativeHdl;
		}

		public string GetMethod()
		{
			return SolveriaCommon.HTTPRequest_GetMethod(m_hdl);
		}

		public Uri GetUri()
		{
			if (uri == null)
			{
				string str = SolveriaCommon.HTTPRequest_GetURI(m_hdl);
				if (!str.Contains("://"))
					str = "http://" + str;
				uri = new Uri(str);
			}
			return uri;
		}

		public byte[] GetBody()
		{
			// The first call with a null buffer returns the body length, and the second fills an
			// array of that size.
			int realSize = SolveriaCommon.HTTPRequest_GetBody(m_hdl, null, 0);
			var data = new byte[realSize];
			SolveriaCommon.HTTPRequest_GetBody(m_hdl, data, realSize);
			return data;
		}
		public string GetBodyAsString()
		{
			var data = GetBody();
			return Encoding.UTF8.GetString(data, 0, data.Length);
		}

		public bool IsShortRequest()
		{
			return SolveriaCommon.HTTPRequest_IsShortRequest(m_hdl);
		}
	}

}
