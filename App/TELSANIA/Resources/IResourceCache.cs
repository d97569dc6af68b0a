/*
 * Cache of resources that has a current state, an assertion on freshness and a gather step. The
 * gather step takes an optional completion callback, and a parameterless event is also declared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace TELSANIA.Resources
{
    public interface IResourceCache
    {
        event Action OnGatheredResources;
        ResourceCache.State CurrentState { get; }
        void AssertIsUpToDate();
        void GatherResources(Action onComplete = null);
        /// <summary>
        /// Returning the dictionary's value enumerator lets foreach run over the cache directly,
        /// yielding resources without their keys.
        /// </summary>
        Dictionary<string, ResourceCache.Resource>.ValueCollection.Enumerator GetEnumerator();
        ResourceCache.Resource TryGetResource(string guid);
    }
}
