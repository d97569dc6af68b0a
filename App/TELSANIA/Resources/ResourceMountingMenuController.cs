/*
 * Connects the parent and children menus to the keyframe editor's current target and to the
 * mount-point picker. The constructor subscribes to menu, editor and animation events, and Dispose
 * removes the same handlers, so the two lists must stay matched. Edits on the selection raise the
 * editor's keyframe modification counter, whose change event schedules Refresh, which reads the
 * selected objects back into the menus. Picking runs through IsPickingParent: setting it true
 * starts the picker, and CancelPicking both stops the picker and resets the flag.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace TELSANIA.Resources
{
    public class ResourceMountingMenuController : System.IDisposable
    {
        public readonly IResourceParentMenu ResourceParentMenu;
        public readonly IResourceChildrenMenu ResourceChildrenMenu;
        public readonly IResourceMountPointPicker ResourceMountPointPicker;
        public readonly IResourceMountingController ResourceMountingController;
        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        public readonly IDistributableObjects DistributableObjects;
        public readonly IResourceCache ResourceCache;
        public readonly IResourceInstanceSelection Selection;
        /// <summary>
        /// The object handed to the picker as the one being mounted.
        /// </summary>
        private IDistributableObject _mounting;

        public ResourceMountingMenuController(
            IResourceParentMenu resourceParentMenu,
            IResourceChildrenMenu resourceChildrenMenu,
            IResourceMountPointPicker resourceMountPointPicker,
            IResourceMountingController resourceMountingController,
            IResourceKeyframeEditor resourceKeyframeEditor,
            IDistributableObjects distributableObjects,
            IResourceCache resourceCache,
            IResourceInstanceSelection selection)
        {
            ResourceParentMenu = resourceParentMenu;
            ResourceChildrenMenu = resourceChildrenMenu;
            ResourceMountPointPicker = resourceMountPointPicker;
            ResourceMountingController = resourceMountingController;
            ResourceKeyframeEditor = resourceKeyframeEditor;
            DistributableObjects = distributableObjects;
            ResourceCache = resourceCache;
            Selection = selection;

            this.ResourceParentMenu.IsPickingParent.OnValueChangedTo += OnSetMountToggled;
            this.ResourceParentMenu.OnPickParentClicked += OnPickParentClicked;
            this.ResourceParentMenu.OnSelectParentClicked += OnSelectParentClicked;
            this.ResourceParentMenu.Parent.OnValueChanged += RefreshPickParentLabel;
            this.ResourceParentMenu.PositionOffset.OnValueChanged += OnPositionOffsetChanged;
            this.ResourceParentMenu.RotationOffset.OnValueChanged += OnRotationOffsetChanged;
            this.ResourceParentMenu.GetMountPoints += GetAvailableMountPoints;
            this.ResourceKeyframeEditor.OnRevert += TryRestoreMountParentGuid;
            this.ResourceKeyframeEditor.Target.OnValueChanged += RefreshNewTarget;
            this.ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged += DelayedRefresh;
            this.DistributableObjects.OnAnimationsApplied += OnAnimationsApplied;

            // Fills the menus and the label once, so they reflect the target before any event
            // fires.
            DelayedRefresh();
            RefreshPickParentLabel();
        }

        public void Dispose()
        {
            this.ResourceParentMenu.IsPickingParent.OnValueChangedTo -= OnSetMountToggled;
            this.ResourceParentMenu.OnPickParentClicked -= OnPickParentClicked;
            this.ResourceParentMenu.OnSelectParentClicked -= OnSelectParentClicked;
            this.ResourceParentMenu.Parent.OnValueChanged -= RefreshPickParentLabel;
            this.ResourceParentMenu.PositionOffset.OnValueChanged -= OnPositionOffsetChanged;
            this.ResourceParentMenu.RotationOffset.OnValueChanged -= OnRotationOffsetChanged;
            this.ResourceParentMenu.GetMountPoints -= GetAvailableMountPoints;
            this.ResourceKeyframeEditor.OnRevert -= TryRestoreMountParentGuid;
            this.ResourceKeyframeEditor.Target.OnValueChanged -= RefreshNewTarget;
            this.ResourceKeyframeEditor.KeyframeModificationCount.OnValueChanged -= DelayedRefresh;
            this.DistributableObjects.OnAnimationsApplied -= OnAnimationsApplied;
        }

        /// <summary>
        /// After a revert, each selected object's parent is read back from the keyframe
        /// interpolated at the target time, so the mount shown matches the restored keyframes.
        /// </summary>
        private void TryRestoreMountParentGuid()
        {
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return;

            foreach (var obj in target.SelectedObjects)
            {
                if (!obj.Object.IsNullOrDestroyed()
                    && ObjectDistribution.TryGetKeyFrames(obj.Object, out var keyFrames)
                    && keyFrames.TryGetInterpolatedKeyFrame(target.DateTime, out var interpolated))
                {
                    var keyFrame = interpolated.keyFrame;
                    // The keyframe stores a parent index, which the keyframe set turns back into a
                    // GUID.
                    obj.ParentGuid = keyFrames.GetParentGuid(keyFrame.ParentIndex);
                }
            }
        }

        private void RefreshNewTarget()
        {
            // A new target invalidates any picking started for the old one.
            CancelPicking();
            DelayCall.AddUnique(Refresh);
        }

        private void DelayedRefresh()
        {
            // Refresh is queued through DelayCall.AddUnique instead of running inside the
            // triggering event.
            DelayCall.AddUnique(Refresh);
        }

        private void Refresh()
        {
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return;

            // Each qualifying object pushes its values into these mixed values; values left at
            // default mean no selected object had mount points.
            MixedValue<int> carryingUsed = default;
            MixedValue<int> carryingCapacity = default;
            MixedValue<string> parentGuid = default;

            using var _ = ObjectPool.AcquireDictionary(out Dictionary<string, List<object>> mountToCarrying);

            bool isFirst = true;
            // Offsets start as NaN and are accumulated, with isFirst telling the first object
            // apart from later ones.
            VbVector3d offsetPosition = VbVector3d.NaN;
            VbVector3d offsetRotation = VbVector3d.NaN;
            var selectedObjects = target.SelectedObjects;
            for (int x = 0; x < selectedObjects.Count; x++)
            {
                var obj = selectedObjects[x];
                // Destroyed objects are skipped before their resource is read, and objects outside
                // the instance selection are skipped next.
                if (obj.Object.IsNullOrDestroyed())
                    continue;
                if (!Selection.ContainsInstance(obj.Object.Resource))
                    continue;
                if (obj.Object.MountPoints is { } mountPoints)
                {
                    int currentChildrenCount = 0;
                    foreach (var mountPoint in mountPoints.Values)
                    {
                        string name = mountPoint.Name;
                        // Used counts carried children across all mount points, and capacity is
                        // the number of mount points; for example, three mount points holding 1, 0
                        // and 2 children give 3 used of 3.
                        currentChildrenCount += mountPoint.CurrentChildren.Count;
                        // Children are merged by mount name across objects, so two objects each
                        // carrying one item on a mount of the same name give a two-item list under
                        // that name.
                        AddToDictionaryList(mountToCarrying, name, mountPoint.CurrentChildren);
                    }
                    carryingUsed.SetValue(currentChildrenCount);
                    carryingCapacity.SetValue(mountPoints.Count);
                    parentGuid.SetValue(obj.ParentGuid);
                    offsetPosition.AccumulateMixedValue((VbVector3d)obj.LocalTransform.Position, isFirst);
                    offsetRotation.AccumulateMixedValue((VbVector3d)obj.LocalTransform.Rotation, isFirst);
                    isFirst = false;
                }
            }


            var mountTransform = GuidToMountPoint(parentGuid);
            ResourceParentMenu.Parent.Value = mountTransform;
            // Choosing a parent is offered only when exactly one instance is selected.
            ResourceParentMenu.CanPickParent.Value = Selection.InstanceCount == 1;
            ResourceParentMenu.PositionOffset.Value = offsetPosition;
            ResourceParentMenu.RotationOffset.Value = offsetRotation;
            ResourceChildrenMenu.CarryingUsed.Value = carryingUsed;
            ResourceChildrenMenu.CarryingCapacity.Value = carryingCapacity;
            ResourceChildrenMenu.MountToCarrying.SetContents(mountToCarrying);
        }

        private static void AddToDictionaryList(Dictionary<string, List<object>> dictionary, string key, List<IDistributableObject> add)
        {
            // An entry is created even when there are no children, so every mount name appears in
            // the children menu.
            if (!dictionary.TryGetValue(key, out var children))
            {
                children = new();
                dictionary.Add(key, children);
            }

            if (add.Count > 0)
                children.AddRange(add);
        }

        private static MixedValue<ITransformer> GuidToMountPoint(MixedValue<string> guid)
        {
            // No value or an empty GUID means unmounted; differing GUIDs give Mixed; a GUID with
            // no transformer gives ResourceMountPoint.Missing.
            if (!guid.HasValue)
                return default;

            if (guid.IsMixed)
                return MixedValue<ITransformer>.Mixed;

            if (string.IsNullOrEmpty(guid.Value))
                return default;

            if (Transformers.Instance.TryGet(guid.Value, out var t))
                return new(t);

            return new(ResourceMountPoint.Missing);
        }

        private void OnAnimationsApplied(HashSet<IDistributableObject> animated)
        {
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return; 
            
            foreach (var obj in target.SelectedObjects)
            {
                // One refresh covers every animated object, so the loop stops at the first match.
                if (animated.Contains(obj.Object))
                {
                    DelayedRefresh();
                    return;
                }
            }
        }

        private void OnSetMountToggled(bool value)
        {
            // The label is updated before the early return, so it follows the toggle even without
            // a target.
            RefreshPickParentLabel();
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return;

            // Picking starts only for a single selected instance that resolves to a distributable
            // object; every other case, including switching off, goes to CancelPicking.
            if (value && Selection.InstanceCount == 1)
            {
                foreach (var proxy in Selection.GetProxyEnumerator())
                {
                    if (ObjectDistribution.TryGetDistributableObject(proxy, out var distributableObject))
                    {
                        _mounting = distributableObject;
                        ResourceMountPointPicker.StartPicking(_mounting, OnMountPointPicked, CancelPicking);
                        return;
                    }
                }
            }

            CancelPicking();
        }

        private void OnMountPointPicked(ResourceMountPoint mount)
        {
            ResourceMountingController.SetMountPoint(mount);
            // Ends picking after the parent is written, which also clears IsPickingParent.
            CancelPicking();
        }

        private void CancelPicking()
        {
            ResourceMountPointPicker.CancelPicking();
            // Resetting the flag keeps the menu toggle in step with the stopped picker.
            ResourceParentMenu.IsPickingParent.Value = false;
        }

        private void RefreshPickParentLabel()
        {
            ResourceParentMenu.PickParentLabel.Value = GetPickParentLabel();
        }

        /// <summary>
        /// The label mirrors the three actions OnPickParentClicked takes, with the checks in the
        /// same order.
        /// </summary>
        private string GetPickParentLabel()
        {
            if (ResourceParentMenu.IsPickingParent.Value)
                return "Cancel";

            if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out var mount))
                return "Dismount";

            return "Pick Mount";
        }

        private void OnPositionOffsetChanged()
        {
            OnOffsetChanged(ResourceParentMenu.PositionOffset.Value, obj =>
            {
                var originalPosition = (VbVector3d)obj.LocalTransform.Position;
                var newPosition = originalPosition;
                // The menu value is merged into the current position; if that leaves it unchanged,
                // the object is not written.
                newPosition.ApplyMixedValue(ResourceParentMenu.PositionOffset.Value);
                if (originalPosition == newPosition)
                    return false;
                obj.LocalTransform.Position = (VbPosition)newPosition;
                return true;
            });
        }

        private void OnRotationOffsetChanged()
        {
            OnOffsetChanged(ResourceParentMenu.RotationOffset.Value, obj =>
            {
                var originalRotation = (VbVector3d)obj.LocalTransform.Rotation;
                var newRotation = originalRotation;
                // Same merge-and-compare as for position, applied to rotation.
                newRotation.ApplyMixedValue(ResourceParentMenu.RotationOffset.Value);
                if (originalRotation == newRotation)
                    return false;
                obj.LocalTransform.Rotation = (VbRotation)newRotation;
                return true;
            });
        }

        private void OnOffsetChanged(VbVector3d offset, Func<ResourceKeyFrameObjectInfo, bool> apply)
        {
            if (!ResourceKeyframeEditor.TryGetTarget(out var target))
                return;

            // An all-NaN offset carries no component to apply, so nothing is changed.
            if (VbVector3d.IsAllNaN(offset))
                return;

            bool performedAnyChanges = false;
            foreach (var obj in target.SelectedObjects)
            {
                if (Selection.ContainsInstance(obj.Object.Resource) && apply(obj))
                {
                    performedAnyChanges = true;
                    obj.ApplyTransform();
                }
            }

            if (performedAnyChanges)
                ResourceKeyframeEditor.KeyframeModificationCount.Value++;
        }

        private void OnPickParentClicked()
        {
            if (ResourceParentMenu.IsPickingParent.Value)
            {
                ResourceParentMenu.IsPickingParent.Value = false;
                return;
            }

            // Clicking while mounted dismounts by applying a null mount point.
            if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out var mount))
            {
                OnMountPointPicked(null);
                return;
            }

            // Setting the flag raises its change event, handled by OnSetMountToggled, which starts
            // the picker.
            ResourceParentMenu.IsPickingParent.Value = true;
        }

        private void OnSelectParentClicked()
        {
            if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out var mountPoint))
            {
                // A scene wrapper is unwrapped so the selection receives the selectable inside it.
                var selectable = mountPoint.Selectable;
                if (selectable is ISceneSelectable sceneSelectable)
                    selectable = sceneSelectable.Selectable;
                Selection.Base.SetContents(selectable);
            }
        }

        /// <summary>
        /// Builds the list the parent menu offers, using the same DefaultMount rule as the picker
        /// and keeping only mount points available to the first selected distributable object.
        /// </summary>
        private List<ResourceMountPoint> GetAvailableMountPoints()
        {
            var selectedObject = GetSelectedDistributableObject();

            List<ResourceMountPoint> result = new();
            foreach (var distributableObject in DistributableObjects.AllObjects)
            {
                var thumbnail = GetResourceThumbnail(distributableObject);
                bool hasCarriables = distributableObject.MountPoints.Count > 1;
                foreach (var mountPoint in distributableObject.MountPoints.Values)
                {
                    if (hasCarriables && mountPoint.Name == "DefaultMount")
                        continue;

                    if (!mountPoint.IsAvailableTo(selectedObject))
                        continue;

                    // Each mount point gets its owner's thumbnail from the resource cache,
                    // overwriting any earlier value.
                    mountPoint.Thumbnail = thumbnail;
                    result.Add(mountPoint);
                }
            }
            return result;
        }

        private IDistributableObject GetSelectedDistributableObject()
        {
            // Returns the first selected proxy that maps to a distributable object, or null when
            // none does.
            foreach (var instance in Selection.GetProxyEnumerator())
                if (ObjectDistribution.TryGetDistributableObject(instance, out var distributableObject))
                    return distributableObject;

            return null;
        }

        private IThumbnail GetResourceThumbnail(IDistributableObject distributableObject)
        {
            var assignmentGuid = distributableObject.Resource.Assignment.Resource.Guid;
            var fileData = ResourceCache.TryGetResource(assignmentGuid);
            // Null when the cache holds no entry for the assignment's resource GUID.
            return fileData?.Thumbnail;
        }
    }
}
