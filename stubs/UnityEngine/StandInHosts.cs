// Stand-in for the Unity engine: the network around the player. A setting (Set, made by the start and by tests) points
// the outside hosts that the code names at a server on this machine, keeping path and query; OpenURL acts as the
// browser for pages on this machine (it follows their redirects, e.g. a sign-in page back to the program's listener).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class StandInHosts
    {
        static readonly Dictionary<string, string> s_Map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        static readonly HttpClient s_Browser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });

        /// <summary>Stand-in only: requests to HOST (or any subdomain of it; "*" for every outside host) go to BASEURL + path.</summary>
        public static void Set(string host, string baseUrl) { lock (s_Map) s_Map[host] = baseUrl.TrimEnd('/'); }
        public static void Clear() { lock (s_Map) s_Map.Clear(); }

        static bool IsLocal(Uri uri) => uri.IsLoopback;

        /// <summary>The address a request to URI reaches.</summary>
        public static Uri Map(Uri uri)
        {
            if (!uri.IsAbsoluteUri || uri.IsFile || IsLocal(uri)) return uri;
            string target;
            lock (s_Map)
            {
                var key = s_Map.Keys.Where(k => uri.Host.Equals(k, StringComparison.OrdinalIgnoreCase) || uri.Host.EndsWith("." + k, StringComparison.OrdinalIgnoreCase))
                    .OrderByDescending(k => k.Length).FirstOrDefault() ?? (s_Map.ContainsKey("*") ? "*" : null);
                if (key == null) return uri;
                target = s_Map[key];
            }
            return new Uri(target + uri.PathAndQuery);
        }

        /// <summary>Opens the page as a browser would, when it is on this machine: GET, following redirects that stay on it.</summary>
        internal static void Browse(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) || !IsLocal(Map(uri))) return;
            Task.Run(async () =>
            {
                for (int i = 0; i < 10 && uri != null && IsLocal(uri = Map(uri)); i++)
                {
                    try
                    {
                        using var response = await s_Browser.GetAsync(uri);
                        var next = response.Headers.Location;
                        uri = next == null ? null : next.IsAbsoluteUri ? next : new Uri(uri, next);
                    }
                    catch (Exception e) { Debug.LogWarning("Browser: " + e.Message); return; }
                }
            });
        }
    }
}
