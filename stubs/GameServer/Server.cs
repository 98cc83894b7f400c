// Stand-in for the game's server: an in-memory HTTP server on 127.0.0.1, seeded from data.json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;

namespace GameServer
{
	// Marks a Server method `string X(Request r)` as the answer to one path.
	[AttributeUsage(AttributeTargets.Method)]
	public class RouteAttribute : Attribute
	{
		public string Path;
		public RouteAttribute(string path) { Path = path; }
	}

	public class Request
	{
		public string Method, Path;
		// Query and url-encoded POST form, merged.
		public Dictionary<string, string> Q = new Dictionary<string, string>();
	}

	public class Account
	{
		public string Nickname, Password, Uid;
		// The 19 fields of getCharacterData in LoginQueue's order; null before creation.
		public string[] Character;
	}

	public partial class Server
	{
		public string Address;
		public JsonObject Data;
		HttpListener listener;
		readonly List<Account> accounts = new List<Account>();
		readonly Dictionary<string, Func<Request, string>> routes = new Dictionary<string, Func<Request, string>>();

		public static Server Start(int port = 0, string dataFile = null)
		{
			var s = new Server();
			s.Data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json"))).AsObject();
			Touch(s.Data);
			foreach (var a in s.Data["accounts"].AsArray())
				s.accounts.Add(new Account {
					Nickname = (string)a["nickname"], Password = (string)a["password"],
					// A character from the data file may stop before the saved PvP switch: it is off.
					Character = a["character"] is JsonArray c ? c.Select(x => x.ToString()).Concat(Enumerable.Repeat("0", Math.Max(0, Fields.Length - c.Count))).ToArray() : null
				});
			foreach (var m in typeof(Server).GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
				if (m.GetCustomAttribute<RouteAttribute>() is RouteAttribute r)
					s.routes[r.Path.TrimEnd('/')] = (Func<Request, string>)m.CreateDelegate(typeof(Func<Request, string>), m.IsStatic ? null : s);
			// HttpListener cannot take port 0: ask the system for a free one, retrying if it is taken meanwhile.
			for (int tries = 0; ; tries++) {
				int p = port;
				if (p == 0) { var t = new TcpListener(IPAddress.Loopback, 0); t.Start(); p = ((IPEndPoint)t.LocalEndpoint).Port; t.Stop(); }
				s.listener = new HttpListener();
				s.listener.Prefixes.Add("http://127.0.0.1:" + p + "/");
				try { s.listener.Start(); s.Address = "http://127.0.0.1:" + p; break; }
				catch (HttpListenerException) when (port == 0 && tries < 10) { }
			}
			Task.Run(s.Loop);
			return s;
		}

		public void Stop() { listener.Close(); }

		public Account AccountOf(string uid)
		{
			lock (this) return uid == null ? null : accounts.Find(a => a.Uid == uid);
		}

		Account Named(string nickname)
		{
			return accounts.Find(a => a.Nickname == nickname);
		}

		// Replies as JSON with accents kept as they are.
		public static string Json(JsonNode n)
		{
			return n.ToJsonString(new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
		}

		// JsonObject builds its children lazily; building them all now makes concurrent reads safe.
		static void Touch(JsonNode n)
		{
			if (n is JsonObject o) foreach (var kv in o) Touch(kv.Value);
			else if (n is JsonArray a) foreach (var x in a) Touch(x);
		}

		async Task Loop()
		{
			while (listener.IsListening) {
				HttpListenerContext ctx;
				try { ctx = await listener.GetContextAsync(); }
				catch (Exception) { return; }
				// Each request on its own task: the client sends several at once.
				_ = Task.Run(() => Answer(ctx));
			}
		}

		void Answer(HttpListenerContext ctx)
		{
			int status = 200;
			string body;
			try {
				var raw = ctx.Request.RawUrl;
				int q = raw.IndexOf('?');
				var r = new Request { Method = ctx.Request.HttpMethod, Path = WebUtility.UrlDecode(q < 0 ? raw : raw.Substring(0, q)) };
				if (q >= 0) Parse(raw.Substring(q + 1), r.Q);
				if (ctx.Request.HasEntityBody)
					using (var rd = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) Parse(rd.ReadToEnd(), r.Q);
				if (routes.TryGetValue(r.Path.TrimEnd('/'), out var route)) body = route(r);
				else { status = 404; body = "Not found: " + r.Path; }
			}
			catch (Exception e) { status = 500; body = e.Message; }
			try {
				var bytes = Encoding.UTF8.GetBytes(body ?? "");
				ctx.Response.StatusCode = status;
				ctx.Response.ContentType = "text/plain; charset=utf-8";
				ctx.Response.ContentLength64 = bytes.Length;
				ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
				ctx.Response.Close();
			}
			catch (Exception) { }
		}

		// a=1&b=x%20y: the last value of a repeated key wins.
		static void Parse(string s, Dictionary<string, string> into)
		{
			foreach (var pair in s.Split('&', StringSplitOptions.RemoveEmptyEntries)) {
				int eq = pair.IndexOf('=');
				into[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
			}
		}
	}
}
