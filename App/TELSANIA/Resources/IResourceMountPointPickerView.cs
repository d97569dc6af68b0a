/*
 * View for mount points during picking: it adds each one with the object being mounted, removes
 * one, clears all, and exposes an int layer.
 */
using TELSANIA.Resources;

namespace TELSANIA.Resources
{
    public interface IResourceMountPointPickerView
    {
        int MountPointViewLayer { get; }
        void Add(ResourceMountPoint resourceMountPoint, IDistributableObject mounting);
        void Remove(ResourceMountPoint resourceMountPoint);
        void Clear();
    }
}
