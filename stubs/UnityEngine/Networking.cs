// Stand-in for Unity's UnityWebRequest/WWWForm: real HTTP through HttpClient, every URL's scheme and host sent to GAME_SERVER.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string name, string value) => fields.Add(new KeyValuePair<string, string>(name, value ?? ""));
        public void AddField(string name, int value) => AddField(name, value.ToString());
    }
}

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        public string text { get; internal set; } = "";
        public byte[] data { get; internal set; } = Array.Empty<byte>();
        public void Dispose() { }
    }
    public class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal volatile bool finished;
        internal readonly ManualResetEventSlim signal = new ManualResetEventSlim();
        public UnityWebRequest webRequest { get; internal set; }
        /// <summary>
        /// Unlike Unity's isDone, which never blocks, this getter can wait up to Engine.NetWaitMs
        /// milliseconds for the request to finish before answering.
        /// </summary>
        public override bool isDone => finished || (Engine.NetWaitMs > 0 && signal.Wait(Engine.NetWaitMs) && finished);
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };

        public string url { get; set; }
        public string method { get; set; } = "GET";
        /// <summary>
        /// This stub never reads timeout, so every request is limited only by the client's fixed
        /// 15-second timeout, unlike Unity, which aborts a request once timeout seconds pass.
        /// </summary>
        public int timeout { get; set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone => op != null && op.finished;
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandlerBuffer();
        readonly Dictionary<string, string> headers = new Dictionary<string, string>();
        WWWForm form;
        UnityWebRequestAsyncOperation op;

        public UnityWebRequest(string url, string method = "GET") { this.url = url; this.method = method; }
        public static UnityWebRequest Get(string url) => new UnityWebRequest(url, "GET");
        public static UnityWebRequest Post(string url, WWWForm form) => new UnityWebRequest(url, "POST") { form = form ?? new WWWForm() };
        public static string EscapeURL(string s) => WebUtility.UrlEncode(s ?? "");
        public static string UnEscapeURL(string s) => WebUtility.UrlDecode(s ?? "");
        public void SetRequestHeader(string name, string value) => headers[name] = value;

        // Keeps path and query; the scheme and host become GAME_SERVER. Without it only loopback URLs are reached.
        internal static string Target(string url)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            if (!Uri.TryCreate(url, UriKind.Absolute, out var u)) return null;
            if (string.IsNullOrEmpty(server)) return u.IsLoopback ? url : null;
            return server.TrimEnd('/') + u.PathAndQuery;
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            // A second call returns the same operation here, unlike Unity, which throws once the
            // request has already been sent.
            if (op != null) return op;
            op = new UnityWebRequestAsyncOperation { webRequest = this };
            string target = Target(url);
            Task.Run(async () =>
            {
                try
                {
                    if (target == null) throw new HttpRequestException("no route");
                    // Any method other than "POST" goes out as GET here, unlike Unity, which sends
                    // the verb as given, such as PUT or DELETE.
                    using var msg = new HttpRequestMessage(method == "POST" ? HttpMethod.Post : HttpMethod.Get, target);
                    if (form != null) msg.Content = new FormUrlEncodedContent(form.fields);
                    foreach (var h in headers) msg.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    using var resp = await client.SendAsync(msg);
                    byte[] body = await resp.Content.ReadAsByteArrayAsync();
                    responseCode = (long)resp.StatusCode;
                    downloadHandler.data = body;
                    downloadHandler.text = System.Text.Encoding.UTF8.GetString(body);
                    if (responseCode >= 400) { result = Result.ProtocolError; error = "HTTP/1.1 " + responseCode + " " + resp.ReasonPhrase; }
                    else result = Result.Success;
                }
                catch (Exception)
                {
                    result = Result.ConnectionError;
                    error = "Cannot connect to destination host";
                }
                finally { op.finished = true; op.signal.Set(); }
            });
            return op;
        }

        /// <summary>
        /// This stub does nothing here, unlike Unity, where Abort stops a request that is still
        /// running.
        /// </summary>
        public void Abort() { }
        public void Dispose() { }
    }
}

