/*
 * Turns a schedule file into a ProgrammeFile by sending it to a remote conversion service. Load
 * checks the extension, starts the async conversion, and yields null on each step until the task
 * finishes. It then yields the programme once, or ends with nothing on failure. The async path
 * gzips the file beside the original, PUTs it with authentication, deserialises the JSON reply and
 * deletes the compressed copy. Progress messages from that path are queued as actions in Jobs and
 * reach the notification that the latest Load call stored only when those actions are run.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web;
using UnityEngine.Networking;

namespace VALVIDEX.Controller
{
    public class ProgrammeFileLoader
    {
        /// <summary>
        /// Actions are only enqueued in this class; queued messages and logs appear when the holder
        /// of the queue invokes them, in enqueue order.
        /// </summary>
        public static readonly Queue<Action> Jobs = new Queue<Action>();

        private static IMainToken _mainToken;
        private static IMainToken MainToken => Injector.Resolve(ref _mainToken);

        /// <summary>
        /// Shared by every Load call: a later Load replaces it, so messages still queued from an
        /// earlier conversion go to the newer notification.
        /// </summary>
        private static IRootNotification _notification;

        public static IEnumerator<ProgrammeFile> Load(IRootNotification notification, string filename)
        {
            _notification = notification;

            // The extension is compared case-insensitively, so "Plan.XER" is accepted as ".xer";
            // any other extension logs an error and yields nothing.
            var extension = Path.GetExtension(filename).ToLower();
            if (".pp".Equals(extension, StringComparison.OrdinalIgnoreCase) ||
                ".mpp".Equals(extension, StringComparison.OrdinalIgnoreCase) ||
                ".xer".Equals(extension, StringComparison.OrdinalIgnoreCase))
            {
                _notification.AddSubNotification($"Loading {extension.ToLower()} File");
                var loadTask = LoadMPXJProgramme(filename);
                // Yields null on each MoveNext while the task runs, so the enumerating coroutine
                // keeps going instead of blocking.
                while (!loadTask.IsCompleted)
                {
                    yield return null;
                }

                var programme = loadTask.Result;
                // A failed conversion arrives as a null result rather than an exception, so the
                // enumerator simply ends without yielding a programme.
                if (programme == null) yield break;
                yield return programme;
            }
            else
            {
                _notification.AddSubNotification($"Invalid File Type {Path.GetExtension(filename)}", NotificationStatus.Warning);
                Debug.LogError("Invalid file type selected");
                yield break;
            }
        }

        static void AddMessageJob(string text, NotificationStatus status)
        {
            Jobs.Enqueue(() =>
            {
                AddMessage(text, status);
            });
        }

        static void AddLogJob(string text)
        {
            Jobs.Enqueue(() =>
            {
                Debug.Log(text);
            });
        }

        static void AddMessage(string text, NotificationStatus status)
        {
            _notification.AddSubNotification(text, status);
        }

        /// <summary>
        /// Any exception from conversion becomes a queued warning, a logged exception and a null
        /// result.
        /// </summary>
        static async Task<ProgrammeFile> LoadMPXJProgramme(string filePath)
        {
            try
            {
                return await ConvertMPXJProgrammeAPI(filePath);
            }
            catch(Exception e)
            {
                AddMessageJob($"Programme Load Failed with Exception: {e}", NotificationStatus.Warning);
                Debug.LogException(e);
                return null;
            }
        }

        static async Task<ProgrammeFile> ConvertMPXJProgrammeAPI(string filePath)
        {
            AddMessageJob("Compressing Schedule File", NotificationStatus.Running);
            // Compress file
            var compressedPath = await GZipFile(filePath);
            AddMessageJob("File Compressed", NotificationStatus.Completed);
            
            try
            {
                AddMessageJob("Converting Schedule File", NotificationStatus.Running);
                // Submit File
                var fileName = HttpUtility.UrlEncode(Path.GetFileName(filePath));
                // The original file name is URL-encoded before being appended as a query value.
                var apiCall = $"{LorsaniaCloud.ProgrammeAPI.Convert}&fileName={fileName}&bucketKey={LorsaniaCloud.ProgrammeAPI.BucketKey}";
                using var www = new UnityWebRequest(apiCall, "PUT", new DownloadHandlerBuffer(),
                    new UploadHandlerFile(compressedPath));
                MainToken.Authenticate(www);
                
                www.SetRequestHeader("Content-Type", "octet-stream");
                www.SetRequestHeader("Content-Encoding", "gzip");
                www.SetRequestHeader("Accept-Encoding", "gzip");

                await www.SendWebRequest();
                
                // Check for upload error
                if (www.responseCode != 200)
                {
                    // Any status other than exactly 200 is treated as failure: the status code and
                    // response body are logged, and null is returned.
                    AddMessageJob($"Failed to run Conversion", NotificationStatus.Warning);
                    Debug.LogError($"Failed to initialize conversion: ({www.responseCode}) {www.downloadHandler.text}");
                    return null;
                }
                
                AddMessageJob($"Completed Conversion", NotificationStatus.Completed);

                // Return loaded file
                var buffer = www.downloadHandler.data;
                var programme = JsonConvert.DeserializeObject<ProgrammeFile>(Encoding.UTF8.GetString(buffer));

                return programme;
            }
            finally
            {
                // Clean up
                FileUtilities.TryDeleteFile(compressedPath);
            }
        }

        static async Task<string> GZipFile(string originalPath)
        {
            // The compressed copy sits next to the original with its extension replaced, so
            // plan.mpp becomes plan.gzip, and File.Create overwrites any existing file of that
            // name.
            string compressedPath = Path.ChangeExtension(originalPath, ".gzip");
            using (var originalFile = File.Open(originalPath, FileMode.Open))
            using (var compressedFile = File.Create(compressedPath))
            using (GZipStream compressor = new GZipStream(compressedFile, CompressionMode.Compress))
            {
                await originalFile.CopyToAsync(compressor);
                
                AddLogJob($"Compressed {originalPath} from ({new FileInfo(originalPath).Length})b to ({new FileInfo(compressedPath).Length})b");
                return compressedPath;
            }
        }
    }
}
