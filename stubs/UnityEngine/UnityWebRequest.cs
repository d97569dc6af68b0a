// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking) over HttpClient (file: URLs and
// plain paths read from disk). The request runs on a worker thread; it is finished (isDone, result, the
// operation's completed event) on the main thread during a frame when the start runs the frame loop
// (HeadlessPlayer.Init), else on the worker.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    /// <summary>
    /// SendWebRequest locks the request and starts Run, which reads the file in one piece through
    /// ReadFile or streams an HTTP body through Send. Both pass bytes to the download handler
    /// through Receive. Finish runs the handler's Complete before it sets result, error and isDone,
    /// so a caller that sees isDone also sees a completed handler. Unlike Unity, some settings are
    /// stored but never used, the certificate handler is never asked, and download progress shows
    /// no partial values.
    /// </summary>
    public class DownloadHandler : IDisposable
    {
        readonly MemoryStream m_Received = new MemoryStream();
        public bool isDone { get; internal set; }
        public string error { get; internal set; }
        public byte[] data => GetData();
        public string text => GetText();
        protected virtual byte[] GetData() => m_Received.ToArray();
        protected virtual string GetText() { var d = GetData(); return d == null ? null : Encoding.UTF8.GetString(d); }
        protected virtual bool ReceiveData(byte[] data, int dataLength) { m_Received.Write(data, 0, dataLength); return true; }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() => 0f;
        public virtual void Dispose() { }
        internal bool Receive(byte[] d, int n) => ReceiveData(d, n);
        internal void ContentLength(ulong n) => ReceiveContentLengthHeader(n);
        internal void Complete() { CompleteContent(); isDone = true; }
        internal float Progress => GetProgress();
    }
    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) => www.downloadHandler?.text;
    }
    public abstract class DownloadHandlerScript : DownloadHandler
    {
        public DownloadHandlerScript() { }
        /// <summary>
        /// The preallocated buffer is ignored. ReceiveData gets the stub's own 64 KiB read buffer
        /// or a trimmed copy, while Unity delivers the data through the buffer passed here.
        /// </summary>
        public DownloadHandlerScript(byte[] preallocatedBuffer) { }
    }
    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_Path;
        FileStream m_Stream;
        /// <summary>
        /// This flag is never read, so an aborted download leaves its file in place. Unity deletes
        /// the file on abort when the flag is set.
        /// </summary>
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) { m_Path = path; }
        public DownloadHandlerFile(string path, bool append) { m_Path = path; if (append) m_Stream = new FileStream(path, FileMode.Append); }
        protected override bool ReceiveData(byte[] data, int dataLength)
        {
            m_Stream ??= new FileStream(m_Path, FileMode.Create, FileAccess.Write);
            m_Stream.Write(data, 0, dataLength);
            return true;
        }
        protected override void CompleteContent() { m_Stream ??= new FileStream(m_Path, FileMode.Create, FileAccess.Write); m_Stream.Dispose(); }
        protected override byte[] GetData() => null;
        public override void Dispose() => m_Stream?.Dispose();
    }
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        Texture2D m_Texture;
        public DownloadHandlerTexture() { }
        /// <summary>
        /// The readable argument is ignored, and the texture is always built the same way, unlike
        /// Unity.
        /// </summary>
        public DownloadHandlerTexture(bool readable) { }
        public Texture2D texture { get { if (m_Texture == null && isDone) { m_Texture = new Texture2D(2, 2); m_Texture.LoadEncoded(data); } return m_Texture; } }
        public static Texture2D GetContent(UnityWebRequest www) => (www.downloadHandler as DownloadHandlerTexture)?.texture;
    }

    public abstract class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public float progress { get; internal set; }
        public virtual void Dispose() { }
    }
    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
    public sealed class UploadHandlerFile : UploadHandler
    {
        public UploadHandlerFile(string filePath) { data = File.ReadAllBytes(filePath); }
    }
    public class CertificateHandler : IDisposable
    {
        /// <summary>
        /// The base handler accepts every certificate, but Send never calls Validate, so only
        /// HttpClient's default checks apply. In Unity the base handler rejects, and a custom
        /// handler decides.
        /// </summary>
        protected virtual bool ValidateCertificate(byte[] certificateData) => true;
        internal bool Validate(byte[] d) => ValidateCertificate(d);
        public void Dispose() { }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }) { Timeout = Timeout.InfiniteTimeSpan };
        readonly Dictionary<string, string> m_RequestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_ResponseHeaders;
        CancellationTokenSource m_Cancel;
        UnityWebRequestAsyncOperation m_Operation;
        bool m_Sent;

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(url, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }
        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler) : this(uri, method) { this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler; }

        public string url { get; set; }
        public Uri uri { get => new Uri(url, UriKind.RelativeOrAbsolute); set => url = value.OriginalString; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public int timeout { get; set; }
        /// <summary>
        /// redirectLimit, useHttpContinue and chunkedTransfer are stored but never read. Redirects
        /// follow HttpClient's own limit, not this value as in Unity.
        /// </summary>
        public int redirectLimit { get; set; } = 32;
        public bool useHttpContinue { get; set; } = true;
        public bool chunkedTransfer { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public long responseCode { get; private set; }
        public bool isDone { get; private set; }
        public bool isModifiable => !m_Sent;
        [Obsolete] public bool isNetworkError => result == Result.ConnectionError;
        [Obsolete] public bool isHttpError => result == Result.ProtocolError;
        /// <summary>
        /// Every handler here reports progress 0, so this jumps from 0 to 1 on completion. Unity's
        /// handlers report partial progress while data arrives.
        /// </summary>
        public float downloadProgress => isDone ? 1f : downloadHandler?.Progress ?? 0f;
        public float uploadProgress => isDone ? 1f : uploadHandler?.progress ?? 0f;
        public ulong downloadedBytes { get; private set; }
        public ulong uploadedBytes { get; private set; }

        public void SetRequestHeader(string name, string value) => m_RequestHeaders[name] = value;
        public string GetRequestHeader(string name) => m_RequestHeaders.TryGetValue(name, out var v) ? v : null;
        public string GetResponseHeader(string name) => m_ResponseHeaders != null && m_ResponseHeaders.TryGetValue(name, out var v) ? v : null;
        public Dictionary<string, string> GetResponseHeaders() => m_ResponseHeaders;

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Sent) throw new InvalidOperationException("UnityWebRequest has already been sent; its properties can't be changed");
            m_Sent = true;
            m_Operation = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Cancel = timeout > 0 ? new CancellationTokenSource(TimeSpan.FromSeconds(timeout)) : new CancellationTokenSource();
            Task.Run(Run);
            return m_Operation;
        }
        [Obsolete] public UnityWebRequestAsyncOperation Send() => SendWebRequest();

        async Task Run()
        {
            Result r; string err = null;
            try
            {
                var target = StandInHosts.Map(uri);
                if (!target.IsAbsoluteUri || target.IsFile) r = ReadFile(target.IsAbsoluteUri ? target.LocalPath : url, ref err);
                else r = await Send(target);
            }
            catch (OperationCanceledException) { r = Result.ConnectionError; err = m_Aborted ? "Request aborted" : "Request timeout"; }
            catch (HttpRequestException e) { r = Result.ConnectionError; err = e.InnerException?.Message ?? e.Message; }
            catch (Exception e) { r = Result.ConnectionError; err = e.Message; }
            Finish(r, err);
        }

        Result ReadFile(string path, ref string err)
        {
            if (!File.Exists(path)) { err = "Cannot connect to destination host"; return Result.ConnectionError; }
            var bytes = File.ReadAllBytes(path);
            responseCode = 0;
            downloadHandler?.ContentLength((ulong)bytes.Length);
            if (downloadHandler != null && !downloadHandler.Receive(bytes, bytes.Length)) { err = "Data Processing Error, see Download Handler error"; return Result.DataProcessingError; }
            downloadedBytes = (ulong)bytes.Length;
            return Result.Success;
        }

        async Task<Result> Send(Uri target)
        {
            using var message = new HttpRequestMessage(new HttpMethod(method), target);
            if (uploadHandler?.data != null)
            {
                message.Content = new ByteArrayContent(uploadHandler.data);
                var type = GetRequestHeader("Content-Type") ?? uploadHandler.contentType ?? "application/octet-stream";
                message.Content.Headers.TryAddWithoutValidation("Content-Type", type);
                uploadedBytes = (ulong)uploadHandler.data.Length;
                uploadHandler.progress = 1f;
            }
            foreach (var h in m_RequestHeaders)
            {
                if (string.Equals(h.Key, "Content-Type", StringComparison.OrdinalIgnoreCase)) continue;
                if (!message.Headers.TryAddWithoutValidation(h.Key, h.Value)) message.Content?.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            using var response = await s_Client.SendAsync(message, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token);
            responseCode = (long)response.StatusCode;
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var h in response.Headers.Concat(response.Content.Headers)) headers[h.Key] = string.Join(", ", h.Value);
            m_ResponseHeaders = headers;
            if (response.Content.Headers.ContentLength is long length) downloadHandler?.ContentLength((ulong)length);
            using (var stream = await response.Content.ReadAsStreamAsync(m_Cancel.Token))
            {
                var buffer = new byte[64 * 1024];
                int n;
                while ((n = await stream.ReadAsync(buffer, 0, buffer.Length, m_Cancel.Token)) > 0)
                {
                    downloadedBytes += (ulong)n;
                    if (downloadHandler != null && !downloadHandler.Receive(n == buffer.Length ? buffer : buffer.Take(n).ToArray(), n))
                    {
                        error = "Data Processing Error, see Download Handler error";
                        return Result.DataProcessingError;
                    }
                }
            }
            if (responseCode >= 400) { error = $"HTTP/1.1 {responseCode} {response.ReasonPhrase}"; return Result.ProtocolError; }
            return Result.Success;
        }

        void Finish(Result r, string err)
        {
            void Done()
            {
                try { downloadHandler?.Complete(); } catch (Exception e) { Debug.LogException(e); }
                result = r;
                if (err != null) error = err;
                isDone = true;
                m_Operation.Complete();
            }
            if (HeadlessPlayer.HasMainThread) HeadlessPlayer.Context.Post(_ => Done(), null);
            else Done();
        }

        bool m_Aborted;
        public void Abort() { m_Aborted = true; m_Cancel?.Cancel(); }
        public void Dispose()
        {
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null);
        public static UnityWebRequest Get(Uri uri) => Get(uri.OriginalString);
        public static UnityWebRequest Delete(string uri) => new UnityWebRequest(uri, kHttpVerbDELETE);
        public static UnityWebRequest Delete(Uri uri) => Delete(uri.OriginalString);
        public static UnityWebRequest Head(string uri) => new UnityWebRequest(uri, kHttpVerbHEAD);
        public static UnityWebRequest Put(string uri, byte[] bodyData) => new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        public static UnityWebRequest Put(string uri, string bodyData) => Put(uri, Encoding.UTF8.GetBytes(bodyData ?? ""));
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) => Put(uri.OriginalString, bodyData);
        public static UnityWebRequest Put(Uri uri, string bodyData) => Put(uri.OriginalString, bodyData);
        [Obsolete] public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = "application/x-www-form-urlencoded";
            return r;
        }
        public static UnityWebRequest Post(string uri, string postData, string contentType)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(Encoding.UTF8.GetBytes(postData ?? "")));
            r.uploadHandler.contentType = contentType;
            return r;
        }
        public static UnityWebRequest Post(Uri uri, string postData, string contentType) => Post(uri.OriginalString, postData, contentType);
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), new UploadHandlerRaw(formData.data));
            r.uploadHandler.contentType = formData.headers["Content-Type"];
            return r;
        }
        public static UnityWebRequest Post(Uri uri, WWWForm formData) => Post(uri.OriginalString, formData);
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }
        public static UnityWebRequest PostWwwForm(string uri, string form) => Post(uri, form, "application/x-www-form-urlencoded");
        public static string EscapeURL(string s) => s == null ? null : WwwEscape(s);
        static string WwwEscape(string s)
        {
            var sb = new StringBuilder();
            foreach (var b in Encoding.UTF8.GetBytes(s))
            {
                char c = (char)b;
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || "-_.".IndexOf(c) >= 0) sb.Append(c);
                else if (c == ' ') sb.Append('+');
                else sb.Append('%').Append(((int)b).ToString("x2"));
            }
            return sb.ToString();
        }
        public static string UnEscapeURL(string s) => s == null ? null : Uri.UnescapeDataString(s.Replace('+', ' '));
        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
            => Encoding.UTF8.GetBytes(string.Join("&", formFields.Select(kv => WwwEscape(kv.Key) + "=" + WwwEscape(kv.Value))));
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(), null);
        /// <summary>
        /// nonReadable is dropped, so the texture is made just as GetTexture(uri) makes it.
        /// </summary>
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) => GetTexture(uri);
        public static UnityWebRequest GetTexture(Uri uri) => GetTexture(uri.OriginalString);
    }
}

namespace UnityEngine
{
    /// <summary>Form fields sent url-encoded, or as multipart/form-data once binary data is added.</summary>
    public class WWWForm
    {
        readonly List<(string name, byte[] data, string fileName, string mimeType)> m_Fields = new List<(string, byte[], string, string)>();
        bool m_Multipart;
        readonly string m_Boundary = "----UnityBoundary" + Guid.NewGuid().ToString("N").Substring(0, 24);
        public void AddField(string fieldName, string value) => AddField(fieldName, value, Encoding.UTF8);
        public void AddField(string fieldName, string value, Encoding e) => m_Fields.Add((fieldName, e.GetBytes(value ?? ""), null, null));
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString(System.Globalization.CultureInfo.InvariantCulture));
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Multipart = true;
            m_Fields.Add((fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream"));
        }
        public Dictionary<string, string> headers => new Dictionary<string, string> { ["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" };
        public byte[] data
        {
            get
            {
                if (!m_Multipart)
                    return Encoding.UTF8.GetBytes(string.Join("&", m_Fields.Select(f => Networking.UnityWebRequest.EscapeURL(f.name) + "=" + Networking.UnityWebRequest.EscapeURL(Encoding.UTF8.GetString(f.data)))));
                var ms = new MemoryStream();
                void W(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                foreach (var f in m_Fields)
                {
                    W("--" + m_Boundary + "\r\n");
                    W(f.fileName == null ? $"Content-Disposition: form-data; name=\"{f.name}\"\r\n\r\n" : $"Content-Disposition: form-data; name=\"{f.name}\"; filename=\"{f.fileName}\"\r\nContent-Type: {f.mimeType}\r\n\r\n");
                    ms.Write(f.data, 0, f.data.Length);
                    W("\r\n");
                }
                W("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
