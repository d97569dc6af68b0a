/*
 * Runs a pointer tool that lets the user click a mount point in the scene to attach an object to.
 * StartPicking shows a marker for every eligible mount point on all distributable objects, keeps
 * the markers in sync as objects are added or removed, and listens for pointer releases. A release
 * over one mount point reports it at once; a release over several opens a dialog of mutually
 * exclusive toggles. CancelPicking undoes the setup, and a non-null _onPick marks the picking
 * state throughout.
 */
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using VALVIDEX.Placement;

namespace TELSANIA.Resources
{
    public class ResourceMountPointPicker : System.IDisposable, IResourceMountPointPicker, IPointerUpHandler, IPointerTool
    {
        public const string PickDialogTitle = "Select a Mount Point";
        public readonly IResourceMountPointPickerView ResourceMountPointPickerView;
        public readonly IDistributableObjects DistributableObjects;
        public readonly IPointerManager PointerManager;
        public readonly ISceneRaycaster SceneRaycaster;
        /// <summary>
        /// The object being mounted; passed to the view so it can leave out mount points not
        /// available to it.
        /// </summary>
        private IDistributableObject _mounting;
        /// <summary>
        /// Non-null only while picking; serves both as the active flag and as the result callback.
        /// </summary>
        private System.Action<ResourceMountPoint> _onPick;
        /// <summary>
        /// Dialog opened when a click hits several mount points; hidden again on cancel.
        /// </summary>
        private IUserInputView _dialog;
        private readonly List<Deets.IToggleFieldView> DialogToggles = new();
        public event Action OnToolCancelled;

        public ResourceMountPointPicker(
            IResourceMountPointPickerView resourceMountPointPickerView,
            IDistributableObjects distributableObjects,
            IPointerManager pointerManager,
            ISceneRaycaster sceneRaycaster)
        {
            ResourceMountPointPickerView = resourceMountPointPickerView;
            DistributableObjects = distributableObjects;
            PointerManager = pointerManager;
            SceneRaycaster = sceneRaycaster;
        }

        public void Dispose()
        {
            CancelPicking();
        }

        public void StartPicking(IDistributableObject mounting, Action<ResourceMountPoint> onPick, Action onCancel)
        {
            // The setup runs inside PointerTools.TrySelectTool, with CancelPicking supplied for
            // the tool's cancellation.
            PointerTools.TrySelectTool(CancelPicking, () =>
            {
                _mounting = mounting;
                ResourceMountPointPickerView.Clear();
                // Subscribes only when not already picking, so a repeated StartPicking does not
                // add the handlers twice; the view is cleared and refilled either way.
                if (_onPick is null)
                    DistributableObjects.AllObjects.AddEvents(OnDistributableAdded, OnDistributableRemoved);
                foreach (var obj in DistributableObjects.AllObjects)
                    OnDistributableAdded(obj);
                _onPick = onPick;
                // Replaces any earlier cancel listener rather than adding to it.
                OnToolCancelled = onCancel;

                PointerManager.AddHandler(PointerPriority.ObjectPlaced_Down, this);

                return this;
            }, CancelPicking);
        }

        public void CancelPicking()
        {
            // The cancel callback runs and the dialog is hidden first, even when no picking is
            // active.
            Extensions.InvokeAndClear(ref OnToolCancelled);
            if (!_dialog.IsNullOrDestroyed())
                _dialog.Hide();
            // Nothing else to undo when picking never started or was already cancelled.
            if (_onPick is null)
                return;
            _onPick = null;
            PointerManager.RemoveHandler(PointerPriority.ObjectPlaced_Down, this);
            DistributableObjects.AllObjects.RemoveEvents(OnDistributableAdded, OnDistributableRemoved);
            ResourceMountPointPickerView.Clear();
        }

        private void OnDistributableAdded(IDistributableObject distributableObject)
        {
            // When an object has more than one mount point its DefaultMount is left out; an object
            // whose only mount point is DefaultMount still shows it.
            bool hasCarriables = distributableObject.MountPoints.Count > 1;
            foreach (var mountPoint in distributableObject.MountPoints.Values)
            {
                if (hasCarriables && mountPoint.Name == "DefaultMount")
                    continue;
                ResourceMountPointPickerView.Add(mountPoint, _mounting);
            }
        }

        private void OnDistributableRemoved(IDistributableObject distributableObject)
        {
            foreach (var mountPoint in distributableObject.MountPoints.Values)
                ResourceMountPointPickerView.Remove(mountPoint);
        }

        public void OnPointerUp(PointerEventData pointer)
        {
            // A release that ends a drag is ignored, as is any release while not picking.
            if (_onPick is null || pointer.dragging)
                return;

            pointer.Use();

            var mounts = ObjectPool.AcquireList<ResourceMountPoint>();
            GatherTargetMountPoints(pointer, mounts);
            // Zero hits do nothing and leave the tool active.
            if (mounts.Count == 1)
                _onPick(mounts[0]);
            else if (mounts.Count > 1)
                ShowPickerDialog(mounts);
            // The pooled list can be released here because the dialog keeps the mount points
            // themselves, not the list.
            ObjectPool.Release(mounts);
        }

        private void GatherTargetMountPoints(PointerEventData pointer, List<ResourceMountPoint> mounts)
        {
            // Raycasts are limited to the layer of the view template, so only mount-point markers
            // are hit.
            var layerMask = 1 << ResourceMountPointPickerView.MountPointViewLayer;
            {
                int count = SceneRaycaster.RayCastAll(SceneRaycaster.ScreenPointToRay(pointer.position), layerMask, out var hits);
                for (int i = 0; i < count; i++)
                {
                    // Colliders may sit on child objects, so the marker is found by searching
                    // upward.
                    var mountPoint = hits[i].collider.GetComponentInParent<ResourceMountPointView>();
                    if (mountPoint != null)
                        mounts.Add(mountPoint.MountPoint);
                }
            }
        }

        private void ShowPickerDialog(List<ResourceMountPoint> mounts)
        {
            DialogToggles.Clear();

            // The first hit starts selected, so Mount always has a target.
            var selected = mounts[0];
            _dialog = IPopupFactory<IUserInputView>.Create();
            _dialog.Title = PickDialogTitle;
            foreach (var mount in mounts)
            {
                // Declared before assignment so the callback can refer to its own toggle.
                Deets.IToggleFieldView toggle = null;
                // The toggles act as a radio group: switching one on turns the others off, and
                // switching the selected one off turns it back on, so exactly one stays on.
                toggle = _dialog.AddToggleField(mount.DisplayName).Set(mount == selected, (value) =>
                {
                    if (value)
                    {
                        selected = mount;
                        foreach (var other in DialogToggles)
                        {
                            if (other != toggle)
                                other.Value = false;
                        }
                    }
                    else if (selected == mount)
                    {
                        toggle.Value = true;
                    }
                });

                DialogToggles.Add(toggle);
            }

            // Mount reports the currently selected point through _onPick.
            _dialog.AddButton("Mount", () =>
            {
                if (selected != null)
                    _onPick(selected);
            }, false, false, true);
            _dialog.AddCancelButton("Cancel", null);
        }

        public bool TryCancel()
        {
            CancelPicking();
            // Cancellation always succeeds.
            return true;
        }

        public void RemoveToolCancelledListeners()
        {
            // Leaves an empty delegate rather than null, so later invocations have nothing to
            // call.
            OnToolCancelled = delegate { };
        }
    }
}
