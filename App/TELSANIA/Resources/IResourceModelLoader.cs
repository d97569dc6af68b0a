/*
 * Declares downloading and loading a resource model, with a callback, an optional notification and
 * a loaded event.
 */
using System;

namespace TELSANIA.Resources
{
    public interface IResourceModelLoader
    {
        event Action<IResourceModel> OnModelLoaded;

        void DownloadAndLoad(ResourceModelData modelData, Action<IResourceModel> onLoaded, bool withNotification);
    }
}
