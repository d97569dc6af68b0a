/*
 * Applies a picked mount point to the keyframe editor's current target by writing its GUID as the
 * parent of each selected object.
 */
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public class ResourceMountingController : IResourceMountingController
    {
        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;

        public ResourceMountingController(IResourceKeyframeEditor resourceKeyframeEditor)
        {
            ResourceKeyframeEditor = resourceKeyframeEditor;
        }

        public void SetMountPoint(ResourceMountPoint mount)
        {
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return;

            // A null mount gives a null GUID, which detaches the objects.
            var guid = mount?.Guid;
            var selected = target.SelectedObjects;
            for (int i = 0; i < selected.Count; i++)
            {
                var obj = selected[i];
                if (obj.ParentGuid != guid)
                {
                    obj.ParentGuid = guid;
                    // Counted once per object that actually changed; objects already on this
                    // parent add nothing.
                    ResourceKeyframeEditor.KeyframeModificationCount.Value++;
                }
            }
        }
    }
}
