/*
 * Menu model for a resource's parent. Eventful values hold the parent, the position and rotation
 * offsets, progress, closest progress, picking state, a label and the parent path data. Click
 * methods sit alongside events for picking a parent, selecting a parent and setting closest
 * progress.
 */
using System;
using System.Collections.Generic;
using TELSANIA.Resources;

namespace TELSANIA.Resources
{
    public interface IResourceParentMenu
    {
        event Action OnPickParentClicked;
        event Action OnSelectParentClicked;
        event Action OnSetClosestProgressClicked;
        /// <summary>
        /// Mount points and paths come from settable Func properties, so a list is produced on each
        /// call and not stored by the menu.
        /// </summary>
        Func<List<ResourceMountPoint>> GetMountPoints { get; set; }
        Func<List<PathData>> GetPaths { get; set; }
        EventfulValue<MixedValue<ITransformer>> Parent { get; }
        EventfulValue<VbVector3d> PositionOffset { get; }
        EventfulValue<VbVector3d> RotationOffset { get; }
        EventfulValue<MixedValue<float>> Progress { get; }
        EventfulValue<float> ClosestProgress { get; }
        EventfulValue<bool> CanPickParent { get; }
        EventfulValue<bool> IsPickingParent { get; }
        EventfulValue<string> PickParentLabel { get; }
        EventfulValue<PathData> ParentPathData { get; }
        void ClickPickParent();
        void ClickSelectParent();
        void ClickSetClosestProgress();
    }
}
