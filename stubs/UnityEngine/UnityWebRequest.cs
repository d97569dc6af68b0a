// Stand-in for the Unity engine's UnityWebRequest (UnityEngine.Networking): a GET over HttpClient
// (file: URLs read from disk), finished on a worker thread; downloadHandler.data holds the body.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        static readonly HttpClient s_Client = new HttpClient();
        public string url { get; set; }
        public DownloadHandler downloadHandler { get; set; } = new DownloadHandler();
        public string error { get; private set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest { url = uri };

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            Task.Run(async () =>
            {
                try
                {
                    var uri = new Uri(url, UriKind.RelativeOrAbsolute);
                    downloadHandler.data = !uri.IsAbsoluteUri || uri.IsFile ? File.ReadAllBytes(uri.IsAbsoluteUri ? uri.LocalPath : url) : await s_Client.GetByteArrayAsync(uri);
                }
                catch (Exception e) { error = e.Message; }
            }).ContinueWith(_ => op.Complete());
            return op;
        }

        public void Dispose() { }
    }
}
