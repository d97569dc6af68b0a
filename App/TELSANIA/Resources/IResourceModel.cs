/*
 * Declares a resource model that queues its own download and load on an enumerator runner. It
 * exposes its data, GameObject, renderers, load state and a loaded event.
 */
using System;
using UnityEngine;

namespace TELSANIA.Resources
{
    /// <summary>
    /// LoadedOrFailed is a single end state that covers both outcomes.
    /// </summary>
    public enum ResourceModelState { Default, Queued, Downloading, LoadedOrFailed }

    public interface IResourceModel
    {
        ResourceModelData ModelData { get; }
        ResourceData ResourceData { get; }

        GameObject GameObject { get; }
        Renderer[] Renderers { get; }
        ResourceModelState State { get; }

        event Action<IResourceModel> OnLoaded;

        void QueueDownloadAndLoad(IEnumeratorRunner runner);
    }

}
