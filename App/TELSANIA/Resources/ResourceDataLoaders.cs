/*
 * Keeps one ResourceDataLoader per bucket: three fixed buckets are made up front, and others are
 * added when a path names them. SetPaths puts every loader into manual keys and routes each
 * bucket/object path to its loader. Refresh waits for the modification registry to be initialized,
 * then refreshes all loaders and calls back once every one has finished. ResourcesEnumerable
 * chains all loaders' entries, and ClearCachedData wipes each bucket's files and the registry
 * cache before raising OnCacheCleared.
 */
using System;
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    public class ResourceDataLoaders : IResourceDataLoaders
    {
        readonly Dictionary<string, ResourceDataLoader> BucketToLoader;
        public readonly IResourceDataModificationRegistry ModificationRegistry;

        /// <summary>
        /// Starts with an empty handler, so it can be raised without a null check.
        /// </summary>
        public event Action OnCacheCleared = () => { };

        public IEnumerable<ResourceDataAndThumbnail> ResourcesEnumerable
        {
            get
            {
                foreach (ResourceDataLoader resourceDataLoader in BucketToLoader.Values)
                {
                    foreach (ResourceDataAndThumbnail resource in resourceDataLoader.ResourcesEnumerable)
                    {
                        yield return resource;
                    }
                }
            }
        }

        public ResourceDataLoaders(IResourceDataModificationRegistry modificationRegistry)
        {
            BucketToLoader = new Dictionary<string, ResourceDataLoader>();

            ModificationRegistry = modificationRegistry;

            Load("vb_resources_people");
            Load("vb_resources_plant");
            Load("vb_resources_materials");

            void Load(string bucketKey) => BucketToLoader.Add(bucketKey, new ResourceDataLoader(modificationRegistry, bucketKey));
        }

        public void SetPaths(IEnumerable<string> paths)
        {
            foreach (ResourceDataLoader resourceDataLoader in BucketToLoader.Values)
            {
                // Every loader, even one no path mentions, ends up with manual, empty keys, so a
                // later refresh of it completes at once.
                resourceDataLoader.ClearObjectKeys();
            }

            string bucketKey = default;
            string objectKey = default;

            foreach (string path in paths)
            {
                StringSpliterator spliterator = new StringSpliterator(path, "/");

                // A path lacking either a bucket or an object segment is logged and skipped.
                if (!spliterator.TryGetNext(out bucketKey) || !spliterator.TryGetNext(out objectKey))
                {
                    IDebug.LogError($"Unable to parse path: {path}");
                    continue;
                }

                if (!BucketToLoader.TryGetValue(bucketKey, out ResourceDataLoader resourceDataLoader))
                {
                    // Buckets added here share the registry used by the fixed buckets.
                    resourceDataLoader = new ResourceDataLoader(ModificationRegistry, bucketKey);
                    // Marked manual so this loader never pulls keys from the registry.
                    resourceDataLoader.ClearObjectKeys();
                    BucketToLoader.Add(bucketKey, resourceDataLoader);
                }

                resourceDataLoader.AddObjectKey(objectKey);
            }
        }

        public void Refresh(Action onComplete)
        {
            // Defers until the registry reports Initialized, then re-enters Refresh from the
            // initialization callback.
            if (ModificationRegistry.CurrentState != ResourceDataModificationRegistry.State.Initialized)
            {
                ModificationRegistry.Initialize(() =>
                {
                    Refresh(onComplete);
                });

                return;
            }

            int groupsComplete = 0;

            foreach (ResourceDataLoader resourceDataLoader in BucketToLoader.Values)
            {
                resourceDataLoader.Refresh(() =>
                {
                    // Example: with three loaders, the third to finish makes the count 3 and fires
                    // onComplete.
                    if (++groupsComplete == BucketToLoader.Count)
                    {
                        onComplete?.Invoke();
                    }
                });
            }
        }

        public void ClearCachedData()
        {
            foreach(ResourceDataLoader resourceDataLoader in BucketToLoader.Values)
            {
                resourceDataLoader.ClearCachedData();
            }

            ModificationRegistry.ClearCache();

            OnCacheCleared();
        }
    }
}
