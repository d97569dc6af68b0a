/*
 * Starts picking a mount point for a distributable object, reporting the pick or a cancel through
 * callbacks; CancelPicking ends it.
 */
using System;

namespace TELSANIA.Resources
{
    public interface IResourceMountPointPicker
    {
        void StartPicking(IDistributableObject mounting, Action<ResourceMountPoint> onPick, Action onCancel);
        void CancelPicking();
    }
}
