// Stand-in for GLTFast.GltfAsset: a component that loads a glTF or GLB file (a path, file: or
// http(s) URL) and builds its default scene as child GameObjects with meshes and materials.
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using GLTFast.Logging;
using UnityEngine;

namespace GLTFast
{
    public class GltfAsset : MonoBehaviour
    {
        static readonly HttpClient Http = new HttpClient();

        public ImportSettings ImportSettings { get; set; }

        /// <summary>
        /// This stub ignores downloadProvider and materialGenerator and reads files with its own
        /// HttpClient or from disk, while glTFast fetches through the download provider it is given
        /// and builds materials with the given material generator.
        /// </summary>
        public virtual async Task<bool> Load(string gltfUrl, IDownloadProvider downloadProvider = null, IDeferAgent deferAgent = null,
            IMaterialGenerator materialGenerator = null, ICodeLogger logger = null, CancellationToken cancellationToken = default)
        {
            try
            {
                Func<string, Task<byte[]>> fetch;
                string baseLocation;
                if (Uri.TryCreate(gltfUrl, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                {
                    fetch = async relative => await Http.GetByteArrayAsync(new Uri(uri, relative), cancellationToken);
                    baseLocation = gltfUrl;
                }
                else
                {
                    string path = uri != null && uri.IsFile ? uri.LocalPath : gltfUrl;
                    string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                    fetch = relative => Task.FromResult(File.ReadAllBytes(Path.Combine(directory, Uri.UnescapeDataString(relative))));
                    baseLocation = Path.GetFileName(path);
                }

                byte[] data = await fetch(baseLocation);
                cancellationToken.ThrowIfCancellationRequested();
                var reader = await GltfReader.Read(data, fetch);
                cancellationToken.ThrowIfCancellationRequested();
                if (deferAgent != null) await deferAgent.BreakPoint();
                if (this == null) return false;
                reader.InstantiateDefaultScene(transform);
                return true;
            }
            catch (OperationCanceledException)
            {
                return false;
            }
            catch (Exception e)
            {
                if (logger != null) logger.Error(LogCode.Download, gltfUrl, e.Message);
                else Debug.LogError($"glTF load of {gltfUrl} failed: {e.Message}");
                return false;
            }
        }
    }
}
