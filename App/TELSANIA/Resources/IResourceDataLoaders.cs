/*
 * Declares a set of resource loaders that are given paths, refreshed with a completion callback
 * and able to clear cached data; a default method wraps Refresh as a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    public interface IResourceDataLoaders
    {
        event Action OnCacheCleared;

        IEnumerable<ResourceDataAndThumbnail> ResourcesEnumerable { get; }

        void SetPaths(IEnumerable<string> paths);

        void Refresh(Action onComplete);

        void ClearCachedData();

        IEnumerator RefreshCoroutine()
        {
            bool isRefreshed = false;

            Refresh(() =>
            {
                isRefreshed = true;
            });

            // Yields one frame at a time until the Refresh callback sets the flag; if Refresh
            // calls back synchronously, the loop never runs.
            while (!isRefreshed)
            {
                yield return null;
            }
        }
    }
}
