// Stands in for the add-in core's native HTTP server and requests (HTTPServer_*, HTTPRequest_*,
// CompleteHTTPRequest): System.Net.HttpListener on 127.0.0.1 only, on the first free port of [port, port+range).
// Each request runs on a worker thread: the add-in's own routes first (AddonBase.cs), then the registered
// addresses; it is answered later, from any thread, through its callback id (unknown or answered ids are
// ignored). An address segment written "(name)" matches a path with or without that segment; a given one
// reaches the handler as "?name=value" ("element/wall/(id)" turns "/element/wall/7?x=1" into
// "/element/wall?id=7&x=1"). Requests go to handlers with absolute URIs; an unknown path gets 404.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MelroBex
{
	internal static partial class SolveriaCommon
	{
		internal class Server
		{
			public string Name;
			public HttpListener Listener;
			public int Port;
			public readonly List<KeyValuePair<string[], HTTPServer_RequestCallback>> Routes = new List<KeyValuePair<string[], HTTPServer_RequestCallback>>();

			/// <summary>The routes the server itself serves; true when it took the request.</summary>
			public virtual bool ServeOwnRoute(int id, Request request, string[] path) => false;
		}

		internal class Request
		{
			public Server Server;
			public HttpListenerContext Context;
			public string Method, Uri;
			public byte[] Body;
			public IntPtr Handle;
			public int Answered;
		}

		static readonly ConcurrentDictionary<int, Request> s_pendingRequests = new ConcurrentDictionary<int, Request>();

		public static IntPtr HTTPServer_Create(string serverName) => NewHandle(new Server { Name = serverName ?? "" });

		public static void HTTPServer_Delete(IntPtr server)
		{
			object o;
			if (server == IntPtr.Zero || !s_handles.TryGetValue(server.ToInt64(), out o) || !(o is Server))
				return;
			StopServer((Server)o);
			FreeHandle(server);
		}

		static bool PortFree(int port)
		{
			var probe = new TcpListener(IPAddress.Loopback, port);
			try { probe.Start(); return true; }
			catch (SocketException) { return false; }
			finally { probe.Stop(); }
		}

		public static void HTTPServer_StartServer(IntPtr server, int port, int range)
		{
			Server s = Deref<Server>(server);
			if (s.Listener != null)
				return;
			if (port == 0)
			{
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
			}
			for (int p = port; p < port + Math.Max(range, 1); p++)
			{
				if (!PortFree(p))
					continue;
				var listener = new HttpListener();
				listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try
				{
					listener.Start();
				}
				catch (Exception ex) when (ex is HttpListenerException || ex is SocketException)
				{
					listener.Close();
					continue;
				}
				s.Listener = listener;
				s.Port = p;
				new Thread(() => Listen(s, listener)) { IsBackground = true, Name = "HTTP " + s.Name }.Start();
				return;
			}
			Fail("No free port in " + port + "-" + (port + Math.Max(range, 1) - 1), -4);
		}

		static void Listen(Server s, HttpListener listener)
		{
			while (listener.IsListening)
			{
				HttpListenerContext context;
				try { context = listener.GetContext(); }
				catch (Exception) { return; }
				ThreadPool.QueueUserWorkItem(_ => Dispatch(s, context));
			}
		}

		static void StopServer(Server s)
		{
			HttpListener l = s.Listener;
			s.Listener = null;
			if (l == null)
				return;
			try { l.Close(); } catch (Exception) { }
			foreach (var pending in s_pendingRequests.Where(p => p.Value.Server == s).ToList())
				CompleteHTTPRequest(pending.Key, 503, new byte[0], 0, "", "");
		}

		public static bool HTTPServer_IsRunning(IntPtr server) => Deref<Server>(server).Listener != null;
		public static void HTTPServer_StopServer(IntPtr server) => StopServer(Deref<Server>(server));
		public static int HTTPServer_GetPort(IntPtr server) => Deref<Server>(server).Port;
		public static void HTTPServer_SetServerName(IntPtr server, string serverName) => Deref<Server>(server).Name = serverName ?? "";
		public static string HTTPServer_GetServerName(IntPtr server) => Deref<Server>(server).Name;

		static string[] Segments(string path) => path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);

		public static void HTTPServer_RegisterRequestHandler(IntPtr server, HTTPServer_RequestCallback callback, string address)
		{
			Server s = Deref<Server>(server);
			lock (s.Routes)
				s.Routes.Add(new KeyValuePair<string[], HTTPServer_RequestCallback>(Segments(address ?? ""), callback));
		}

		/// <summary>The handler's path and query when the address matches; captured segments move to the query.</summary>
		internal static bool MatchRoute(string[] route, string[] path, string query, out string pathAndQuery)
		{
			pathAndQuery = null;
			var literal = new List<string>();
			var captured = new List<string>();
			if (path.Length > route.Length)
				return false;
			for (int i = 0; i < route.Length; i++)
			{
				bool capture = route[i].StartsWith("(") && route[i].EndsWith(")");
				if (i >= path.Length)
				{
					if (!capture)
						return false;
				}
				else if (capture)
					captured.Add(route[i].Substring(1, route[i].Length - 2) + "=" + Uri.EscapeDataString(path[i]));
				else if (string.Equals(route[i], path[i], StringComparison.OrdinalIgnoreCase))
					literal.Add(Uri.EscapeDataString(route[i]));
				else
					return false;
			}
			if (!string.IsNullOrEmpty(query))
				captured.Add(query);
			pathAndQuery = "/" + string.Join("/", literal) + (captured.Count > 0 ? "?" + string.Join("&", captured) : "");
			return true;
		}

		static void Dispatch(Server s, HttpListenerContext context)
		{
			var request = new Request { Server = s, Context = context, Method = context.Request.HttpMethod };
			int id = Interlocked.Increment(ref s_lastCompletable);
			s_pendingRequests[id] = request;
			try
			{
				using (var body = new MemoryStream())
				{
					context.Request.InputStream.CopyTo(body);
					request.Body = body.ToArray();
				}
				string[] path = Segments(context.Request.Url.AbsolutePath).Select(Uri.UnescapeDataString).ToArray();
				string query = context.Request.Url.Query.TrimStart('?');
				string origin = "http://127.0.0.1:" + s.Port;
				request.Uri = origin + context.Request.Url.PathAndQuery;
				if (s.ServeOwnRoute(id, request, path))
					return;
				KeyValuePair<string[], HTTPServer_RequestCallback>[] routes;
				lock (s.Routes)
					routes = s.Routes.ToArray();
				foreach (var route in routes)
				{
					string pathAndQuery;
					if (!MatchRoute(route.Key, path, query, out pathAndQuery))
						continue;
					request.Uri = origin + pathAndQuery;
					request.Handle = NewHandle(request);
					route.Value(request.Handle, id);
					return;
				}
				Respond(id, 404, "Request is not supported.");
			}
			catch (Exception ex)
			{
				Respond(id, 500, ex.Message);
			}
		}

		internal static void Respond(int id, int code, string text, string contentType = "")
		{
			byte[] body = Encoding.UTF8.GetBytes(text ?? "");
			CompleteHTTPRequest(id, code, body, body.Length, contentType, "");
		}

		static Request Req(IntPtr request) => Deref<Request>(request);

		public static string HTTPRequest_GetMethod(IntPtr request) => Req(request).Method;
		public static string HTTPRequest_GetURI(IntPtr request) => Req(request).Uri;

		public static int HTTPRequest_GetBody(IntPtr request, byte[] buffer, int size)
		{
			byte[] body = Req(request).Body;
			if (buffer != null)
				Array.Copy(body, buffer, Math.Min(Math.Min(size, body.Length), buffer.Length));
			return body.Length;
		}

		public static bool HTTPRequest_IsShortRequest(IntPtr request) => Req(request).Body.Length <= 4096;

		public static void CompleteHTTPRequest(int callbackId, int httpCode, byte[] body, int bodyLength, string contentType, string reason)
		{
			Request request;
			if (!s_pendingRequests.TryRemove(callbackId, out request) || Interlocked.Exchange(ref request.Answered, 1) == 1)
				return;
			FreeHandle(request.Handle);
			try
			{
				HttpListenerResponse response = request.Context.Response;
				response.StatusCode = httpCode;
				if (!string.IsNullOrEmpty(reason))
					response.StatusDescription = reason;
				response.ContentType = string.IsNullOrEmpty(contentType) ? "text/plain; charset=utf-8" : contentType;
				if (request.Server.Name.Length > 0)
					response.Headers["Server"] = request.Server.Name;
				int length = body == null ? 0 : Math.Min(bodyLength, body.Length);
				response.ContentLength64 = length;
				if (length > 0)
					response.OutputStream.Write(body, 0, length);
				response.Close();
			}
			catch (Exception)
			{
				// The client went away or the server stopped; nothing is left to answer.
			}
		}
	}
}
