/*
 * Loads the JSON resource descriptions of one cloud bucket into a reused list of entries, each
 * with a thumbnail. Refresh picks the object keys, either given by hand through ClearObjectKeys
 * and AddObjectKey or taken from registry paths under this bucket, sizes the list to match and
 * starts one task per entry. An entry is filled from the shared prefab table or a local JSON file,
 * or else is queued into a batch that is downloaded after every entry has been examined. A count
 * of finished entries drives IsLoadingComplete, and OnLoadingComplete re-enters Refresh to release
 * waiting callers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

namespace TELSANIA.Resources
{
    public class ResourceDataLoader
    {
        /// <summary>
        /// Shared by every loader; a resource whose final object key, suffix included, is found
        /// here takes this data and skips both disk and download.
        /// </summary>
        public static readonly Dictionary<string, ResourceData> ObjectKeyToPrefabResource = new Dictionary<string, ResourceData>();

        public const string JsonSuffix = ".json";
        public const string ModelSuffix = ".glb";
        public const string ThumbnailSuffix = "_thumbnail.png";

        readonly List<ResourceDataAndThumbnail> Resources = new List<ResourceDataAndThumbnail>();
        /// <summary>
        /// A set, so duplicate keys collapse; its enumeration order decides which Resources entry
        /// each key fills. Outside manual mode, keys are only ever added.
        /// </summary>
        readonly HashSet<string> ObjectKeys = new HashSet<string>();
        readonly IResourceDataModificationRegistry ModificationRegistry;
        readonly string BucketKey;
        readonly string PersistentDataPath;

        int _totalObjectsToLoad;
        /// <summary>
        /// Starts at -1 so IsLoadingComplete is false (-1 &lt; 0) before any load, which makes the
        /// first Refresh start one.
        /// </summary>
        int _loadedObjects = -1;
        bool _hasManualObjectKeys;
        bool _isRefreshing;
        int _downloadID; // Incremented each time we process the asset list, so that old downloads can be ignored

        public event Action OnLoadingComplete;
        public IEnumerable<ResourceDataAndThumbnail> ResourcesEnumerable => Resources;
        public bool IsLoadingComplete => _loadedObjects >= _totalObjectsToLoad;

        public ResourceDataLoader(IResourceDataModificationRegistry modificationRegistry, string bucketKey)
        {
            ModificationRegistry = modificationRegistry;
            BucketKey = bucketKey;

            PersistentDataPath = LorsaniaFolders.PreppedAssetsFolder + BucketKey;

            Directory.CreateDirectory(PersistentDataPath);
        }

        public void ClearObjectKeys()
        {
            _hasManualObjectKeys = true;
            ObjectKeys.Clear();
        }

        public void AddObjectKey(string objectKey)
        {
            ObjectKeys.Add(objectKey);
        }

        /// <summary>
        /// Calls back at once if the last load finished. Otherwise it subscribes a handler that
        /// calls Refresh again on completion, so the check is repeated then; only an idle loader
        /// starts RefreshInternal, and later callers just wait.
        /// </summary>
        public void Refresh(Action onComplete)
        {
            if (IsLoadingComplete)
            {
                onComplete?.Invoke();
                return;
            }

            OnLoadingComplete += () => Refresh(onComplete);

            if (!_isRefreshing)
            {
                RefreshInternal();
            }
        }

        void RefreshInternal()
        {
            _isRefreshing = true;

            foreach (ResourceDataAndThumbnail resourceData in Resources)
            {
                resourceData.data = null;
                resourceData.thumbnail.Dispose();
                resourceData.thumbnail = null;
            }

            if (!_hasManualObjectKeys && ModificationRegistry != null)
            {
                foreach (string path in ModificationRegistry.Paths)
                {
                    // Registry paths have the form bucket/object; the Substring drops the bucket
                    // and one separator. For example, bucket 'abc' and path 'abc/chair' (length 9)
                    // give Substring(4, 5) = 'chair'.
                    if (path.StartsWith(BucketKey, StringComparison.Ordinal))
                    {
                        ObjectKeys.Add(path.Substring(BucketKey.Length + 1, path.Length - BucketKey.Length - 1));
                    }
                }
            }

            // With no keys the counters become 0 of 0, so loading counts as complete and waiting
            // callers run at once.
            if (ObjectKeys.Count == 0)
            {
                _isRefreshing = false;
                _loadedObjects = 0;
                _totalObjectsToLoad = 0;

                CommonUtilities.Nullify(ref OnLoadingComplete)?.Invoke();
                return;
            }

            DownloadOutdatedResources();
        }

        void DownloadOutdatedResources()
        {
            // Clear excess entries, instantiate missing ones.
            if (Resources.Count > ObjectKeys.Count)
            {
                Resources.RemoveRange(ObjectKeys.Count, Resources.Count - ObjectKeys.Count);
            }
            else
            {
                while (Resources.Count < ObjectKeys.Count)
                {
                    Resources.Add(new ResourceDataAndThumbnail());
                }
            }

            int index = 0;

            foreach (string objectKey in ObjectKeys)
            {
                ResourceDataAndThumbnail resource = Resources[index++];

                resource.bucketKey = BucketKey;
                resource.objectKey = objectKey.Trim();

                // After trimming, keys ending in .gzip are kept as they are; all others get .glb,
                // e.g. 'chair' becomes 'chair.glb'.
                if (!resource.objectKey.EndsWith(".gzip"))
                {
                    resource.objectKey += ModelSuffix;
                }
            }

            ProcessResources();
        }

        /// <summary>
        /// Bumps the download ID so callbacks from older batches can recognise themselves and
        /// resets the count to 0 of N. It then examines all entries concurrently; the batch is sent
        /// only after every task has finished, so every needed download is queued first.
        /// </summary>
        async void ProcessResources()
        {
            int downloadID = ++_downloadID;

            _loadedObjects = 0;
            _totalObjectsToLoad = Resources.Count;

            ResourceAssetDownloadBatch batch = new ResourceAssetDownloadBatch(BucketKey);

            Task[] tasks = new Task[Resources.Count];

            for (int i = 0; i < Resources.Count; i++)
            {
                tasks[i] = ProcessResource(downloadID, batch, Resources[i]);
            }

            await Task.WhenAll(tasks);

            batch.Download();
        }

        /// <summary>
        /// Each entry must end in one OnObjectLoaded call, through a prefab hit, a readable local
        /// JSON, or a download that succeeds or fails, or the count never reaches the total.
        /// </summary>
        async Task ProcessResource(
            int downloadID,
            ResourceAssetDownloadBatch batch,
            ResourceDataAndThumbnail resource
        )
        {
            if (ObjectKeyToPrefabResource.TryGetValue(resource.objectKey, out ResourceData prefabResourceData))
            {
                Log($"Using prefab resource {resource.objectKey}");

                resource.data = prefabResourceData;

                OnObjectLoaded();
            }
            else
            {
                // Example: 'chair.glb' gives assetName 'chair', so the local files are chair.json
                // and chair_thumbnail.png in the bucket directory.
                GetAssetPath(resource.bucketKey, resource.objectKey, out string assetName, out string assetPathWithoutExtension);

                string jsonPath = assetPathWithoutExtension + JsonSuffix;
                string thumbnailLocalPath = assetPathWithoutExtension + ThumbnailSuffix;

                resource.thumbnail = new ResourceThumbnail(BucketKey, assetName + ThumbnailSuffix, thumbnailLocalPath);

                bool downloadJson = true;

                if (ModificationRegistry != null)
                {
                    // When this returns true the local JSON is not read, and the entry falls
                    // through to a fresh download.
                    if (ModificationRegistry.DeleteLocalIfModifiedInCloud(BucketKey, assetName))
                    {
                        downloadJson = false;
                    }
                }

                if (downloadJson)
                {
                    if (FileUtilities.Exists(jsonPath))
                    {
                        // Soft failure: a missing file yields null silently and other errors log a
                        // warning; a null result queues a download below.
                        resource.data = await LoadResourceData(jsonPath, true);

                        if (resource.data != null)
                        {
                            OnObjectLoaded();
                        }
                    }
                }

                // Reached after a changed cloud copy, a missing file or unreadable JSON; any local
                // file is removed before the new one is fetched.
                if (resource.data == null)
                {
                    FileUtilities.TryDeleteFile(jsonPath);

                    batch.ObjectKeys.Add(assetName + JsonSuffix);
                    batch.Downloads.Add(new ResourceAssetDownload(jsonPath, async () =>
                    {
                        // A newer ProcessResources has reset the counters since this batch was
                        // queued, so a stale result must not count toward them.
                        if (downloadID != _downloadID)
                        {
                            Log($"Abandoning download {jsonPath} ({downloadID} != {_downloadID})");
                            return;
                        }

                        // Hard failure: read or parse errors are logged as errors and leave data
                        // null, yet the entry still counts as loaded, as does a failed download
                        // below.
                        resource.data = await LoadResourceData(jsonPath, false);

                        ModificationRegistry?.OnFileDownloaded(BucketKey, assetName);

                        OnObjectLoaded();
                    },
                    error =>
                    {
                        if (downloadID != _downloadID)
                        {
                            Log($"Abandoning download {jsonPath} ({downloadID} != {_downloadID})");
                            return;
                        }

                        OnObjectLoaded();
                    }));
                }
            }
        }

        void OnObjectLoaded()
        {
            ++_loadedObjects;

            // Example: with 3 entries, the third call makes 3 >= 3, clears _isRefreshing and
            // raises the completion event.
            if (IsLoadingComplete)
            {
                _isRefreshing = false;

                CommonUtilities.Nullify(ref OnLoadingComplete)?.Invoke();
            }
        }

        /// <summary>
        /// Reading and parsing run on a worker thread; json is kept outside the lambda so an error
        /// message can show the text read before parsing failed.
        /// </summary>
        async Task<ResourceData> LoadResourceData(string filePath, bool softFailure = false)
        {
            string json = null;

            try
            {
                return await Task.Run(() =>
                {
                    json = FileUtilities.ReadAllText(filePath);
                    return JsonConvert.DeserializeObject<ResourceData>(json);
                });
            }
            catch (Exception e)
            {
                if (softFailure && e is FileNotFoundException)
                {
                    return null;
                }

                string message =
                    $"{e.GetType().Name} while loading '{filePath}':\nJSON = {json}"
                    + $"\n{e}"
                ;

                if (softFailure)
                {
                    UnityEngine.Debug.LogWarning(message);
                }
                else
                {
                    UnityEngine.Debug.LogError(message);
                }

                return null;
            }
        }

        /// <summary>
        /// Deletes every file under this bucket's folder and its subfolders; the folders and the
        /// in-memory entries stay.
        /// </summary>
        public void ClearCachedData()
        {
            foreach (string file in Directory.EnumerateFiles(PersistentDataPath , "*.*", SearchOption.AllDirectories))
            {
                File.Delete(file);
            }
        }

        /// <summary>
        /// The Conditional attribute drops calls to Log, arguments included, unless
        /// LOG_RESOURCE_LOADING is defined.
        /// </summary>
        [Conditional("LOG_RESOURCE_LOADING")]
        public void Log(object message)
        {
            UnityEngine.Debug.Log($"{nameof(ResourceDataLoader)} {BucketKey}: {message}");
        }

        public static string GetDirectory(
            string bucketKey
        )
        {
            return LorsaniaFolders.PreppedAssetsFolder + bucketKey + "/";
        }

        /// <summary>
        /// Folders in the object key are dropped: bucket 'b' and key 'models/chair.glb' give
        /// assetName 'chair' and GetDirectory('b') + 'chair'.
        /// </summary>
        public static void GetAssetPath(
            string bucketKey,
            string objectKey,
            out string assetName,
            out string assetPathWithoutExtension
        )
        {
            assetName = Path.GetFileNameWithoutExtension(objectKey);
            assetPathWithoutExtension = GetDirectory(bucketKey) + assetName;
        }

        public static void Delete(string assetPath)
        {
            FileUtilities.TryDeleteFile(assetPath + JsonSuffix);
            FileUtilities.TryDeleteFile(assetPath + ModelSuffix);
            FileUtilities.TryDeleteFile(assetPath + ThumbnailSuffix);
        }
    }
}
