/*
 * Feeds the mount section of the resource inspector. For the targeted resource it fills a
 * ResourceMountData with a mount-point picker, a scene-pick action, the current mount, the offsets
 * and a list of carried objects. ProvideData always tears down first through OnDisable. When a
 * target with selected objects exists, it then takes the data and runs OnEnable, which binds to
 * the parent menu and the children menu. Parent changes drive the picker state, the labels and the
 * read-only rules, while carrying changes rebuild the capacity text and the carried rows.
 * OnDisable must undo every binding and release the data before new data is taken.
 */
using System;
using System.Collections.Generic;
using Deets;
using UnityEngine.Events;

namespace TELSANIA.Resources
{
    public class ResourceMountDataProvider : IInspectorDataProvider
    {
        /// <summary>
        /// Passed to every FeatureEnforcer.Enforce call below so that feature's read-only rules are
        /// applied to the mount fields and the offset actions.
        /// </summary>
        public Feature Feature => Features.ProjectResources;

        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        public readonly IResourceParentMenu ResourceParentMenu;
        public readonly IResourceChildrenMenu ResourceChildrenMenu;
        public readonly IResourceMountingController ResourceMountingController;
        public readonly ISelection Selection;

        /// <summary>
        /// Null whenever no resource with selected objects is targeted. The handlers below
        /// dereference it, so they are bound only between OnEnable and OnDisable.
        /// </summary>
        private ResourceMountData _data;
        private const string MountPointsMenuHeader = "Pick Available Mount Point";

        public ResourceMountDataProvider(IResourceKeyframeEditor resourceKeyframeEditor,
            IResourceParentMenu resourceParentMenu, IResourceChildrenMenu resourceChildrenMenu,
            IResourceMountingController resourceMountingController,
            ISelection selection)
        {
            ResourceKeyframeEditor = resourceKeyframeEditor;
            ResourceParentMenu = resourceParentMenu;
            ResourceChildrenMenu = resourceChildrenMenu;
            ResourceMountingController = resourceMountingController;
            Selection = selection;
        }

        public void ProvideData(InspectorData data)
        {
            // Previous bindings and data are released first, so repeated calls never stack
            // handlers. If the check below fails, nothing is rebound and _data stays null.
            OnDisable();

            if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo info) || info.SelectedObjects.Count <= 0)
            {
                return;
            }

            _data = data.GetOrCreate<ResourceMountData>().Value;

            OnEnable();
        }

        protected virtual void OnEnable()
        {
            // Assigned before any binding, because the offset refresh triggered by the parent
            // handler reads its values through this menu.
            _data.ResourceParentMenu = ResourceParentMenu;

            _data.PickFromMenu.Value.ElementHeight.Value = 30f;
            _data.PickFromMenu.Value.Selectables = _data.ResourceParentMenu.GetMountPoints;
            _data.PickFromMenu.Value.PickerTitle.Value = MountPointsMenuHeader;

            // Each BindTo here is paired with an UnBindTo in OnDisable. A binding without its
            // removal would keep this provider reacting after the data is disposed.
            ResourceParentMenu.CanPickParent.BindTo(CanPickParentChangedTo);
            ResourceParentMenu.PickParentLabel.BindTo(PickParentLabelChangedTo);
            ResourceParentMenu.Parent.BindTo(OnParentChangedTo);

            ResourceChildrenMenu.CarryingUsed.InvokeAndRegisterOnValueChanged(OnCarryingValuesChanged);
            ResourceChildrenMenu.CarryingCapacity.InvokeAndRegisterOnValueChanged(OnCarryingValuesChanged);
            ResourceChildrenMenu.MountToCarrying.OnCollectionModified += OnMountToCarryingChanged;

            // Called directly so Carried reflects the current contents before any later
            // modification fires.
            OnMountToCarryingChanged();
        }

        protected virtual void OnDisable()
        {
            // Unbinding runs even when nothing was bound, as on the first ProvideData call.
            ResourceParentMenu.CanPickParent.UnBindTo(CanPickParentChangedTo);
            ResourceParentMenu.PickParentLabel.UnBindTo(PickParentLabelChangedTo);
            ResourceParentMenu.Parent.UnBindTo(OnParentChangedTo);
            
            ResourceChildrenMenu.CarryingUsed.OnValueChanged -= OnCarryingValuesChanged;
            ResourceChildrenMenu.CarryingCapacity.OnValueChanged -= OnCarryingValuesChanged;
            ResourceChildrenMenu.MountToCarrying.OnCollectionModified -= OnMountToCarryingChanged;
            
            // It's important to remove the selector's selectables, or it can leak the Scene Objects that would be otherwise cleaned up.
            if (_data != null)
            {
                _data.PickFromMenu.Value.Selectables = null;
                _data.PickFromMenu.Value.OnSelected = null;
                _data.Dispose();
                _data = null;
            }
        }

        /// <summary>
        /// Enabling parent picking turns on the menu picker and gives the scene-pick button
        /// ClickPickParent. Disabling strips the button's action but keeps its label.
        /// </summary>
        private void CanPickParentChangedTo(bool canPickMount)
        {
            SetMenuPickerInteractable(canPickMount);

            NamedAction action = _data.PickFromScene.Value;

            // Only the action is replaced and the name set by PickParentLabelChangedTo is kept, so
            // the two bindings can fire in either order without overwriting each other.
            _data.PickFromScene.Value = action.WithAction(canPickMount ? ResourceParentMenu.ClickPickParent : null);
        }

        private void PickParentLabelChangedTo(string text)
        {
            NamedAction action = _data.PickFromScene.Value;
            _data.PickFromScene.Value = action.WithName(text);
        }

        private void OnParentChangedTo(MixedValue<ITransformer> parent)
        {
            _data.Refresh();
            // Drops the overrides left from the previous parent before Enforce below adds them
            // again.
            ReadonlyFieldOverrides.RemoveOverride(_data);

            // The return value is not checked. The cases below depend only on whether transformer
            // casts to a ResourceMountPoint.
            parent.TryGetValue(out ITransformer transformer);

            ResourceMountPoint mount = transformer as ResourceMountPoint;
            bool hasValidMount = mount != null;
            // ResourceMountPoint.Missing counts as a valid mount for the label and for locking the
            // menu picker, but not as a real one. It therefore gets no select action and the
            // offsets stay non-interactive.
            bool hasRealMount = hasValidMount && mount != ResourceMountPoint.Missing;
            // Example: selected objects with differing parents give "~", and no parent at all
            // gives "None".
            string mountText = hasValidMount ? mount.ToString() : parent.IsMixed ? "~" : "None";
            _data.LiftedBy.Value = new NamedAction(mountText, hasRealMount ? ResourceParentMenu.ClickSelectParent : null);

            // The menu picker is offered only while no mount is set.
            SetMenuPickerInteractable(!hasValidMount);
            _data.SetInteractable(hasRealMount);

            // AddReadonly is chained only when Enforce returns a non-null result.
            FeatureEnforcer.Enforce(Feature, _data)
                ?.AddReadonly(nameof(_data.PickFromMenu))
                .AddReadonly(nameof(_data.Position))
                .AddReadonly(nameof(_data.Rotation));

            SetActionStates();
        }

        private void SetActionStates()
        {
            // PickFromScene is marked read-only here, apart from the fields handled in
            // OnParentChangedTo.
            FeatureEnforcer.Enforce(Feature, _data)?.AddReadonly(nameof(_data.PickFromScene));

            for (int i = 0; i < _data.PositionOffset.Count; i++)
            {
                NamedAction action = _data.PositionOffset[i];
                // Enforce changes the local by ref, so the result has to be stored back into the
                // list at the same index.
                FeatureEnforcer.Enforce(Feature, ref action);
                _data.PositionOffset[i] = action;
            }
            for (int i = 0; i < _data.RotationOffset.Count; i++)
            {
                NamedAction action = _data.RotationOffset[i];
                FeatureEnforcer.Enforce(Feature, ref action);
                _data.RotationOffset[i] = action;
            }
        }

        private void SetMenuPickerInteractable(bool canPick)
        {
            // Clearing OnSelected makes the picker inert, and an open picker is closed so it does
            // not stay on screen without a handler.
            _data.PickFromMenu.Value.OnSelected = canPick ? SetSelectedMountPoint : null;
            if (canPick == false)
            {
                _data.PickFromMenu.Value.ClosePicker();
            }
            // The picker object was changed in place rather than reassigned, so the change is
            // raised explicitly for views to update.
            _data.PickFromMenu.InvokeOnValueChanged();
        }

        private void SetSelectedMountPoint(ISelectable selectable)
        {
            // Selections that are not mount points are ignored, and picking mode stays on.
            if (selectable is ResourceMountPoint point)
            {
                ResourceMountingController.SetMountPoint(point);
                ResourceParentMenu.IsPickingParent.Value = false;
            }
        }

        private void OnCarryingValuesChanged()
        {
            string used = ResourceChildrenMenu.CarryingUsed.Value.ToString();
            string capacity = ResourceChildrenMenu.CarryingCapacity.Value.ToString();

            // Example: 2 used out of a capacity of 5 shows "2/5".
            _data.Carrying = used + "/" + capacity;
        }

        private void OnMountToCarryingChanged()
        {
            // Rebuilt from scratch on every modification. Example: mount A with no items and mount
            // B with two items give three rows: A "None", then B with each of its two items.
            _data.Carried.Clear();
            foreach (KeyValuePair<string, List<object>> kvp in ResourceChildrenMenu.MountToCarrying)
            {
                if (kvp.Value.Count == 0)
                {
                    AddMountToCarrying(kvp.Key, null);
                    continue;
                }

                foreach (object carrying in kvp.Value)
                {
                    AddMountToCarrying(kvp.Key, carrying);
                }
            }
        }

        private void AddMountToCarrying(string mount, object carrying)
        {
            UnityAction action = null;

            // Only scene-selectable carried objects get a click action, which replaces the
            // selection with that object. Other entries are labels only.
            if (carrying is ISceneSelectable sceneSelectable)
            {
                action = () => Selection.SetContents(sceneSelectable.Selectable);
            }

            NamedAction namedAction = new NamedAction(CarryingToString(carrying), action);

            _data.Carried.Add(EventfulField.Create(mount, namedAction, false));
        }

        /// <summary>
        /// Example: a distributable whose resource is named Crate with index 3 shows "Crate [3]";
        /// null shows "None"; anything else uses its ToString.
        /// </summary>
        private static string CarryingToString(object carrying)
        {
            if (carrying == null)
            {
                return "None";
            }

            if (carrying is IDistributableObject distributable)
            {
                return $"{distributable.Resource.Assignment.Resource.Name} [{distributable.Resource.Index}]";
            }

            return carrying.ToString();
        }
    }
}
