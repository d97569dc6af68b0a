/*
 * Fills a ResourcePathData for the targeted resource so the inspector can show and edit the path
 * it is mounted on. ProvideData tears down, takes the data and binds to the parent menu's parent
 * and closest-progress values. Each parent change rebuilds the labels, interactivity and read-only
 * rules, and binds Progress only when the parent is a path. Progress drives the percent and
 * distance sliders, and edits to either slider are turned back into a 0 to 1 progress. The slider
 * handlers are detached during updates so the two sides do not feed each other.
 */
using System;
using Deets;
using UnityEngine;
using UnityEngine.UI;
using LocalisationUnits;
using VALVIDEX;

namespace TELSANIA.Resources
{
    public class ResourcePathDataProvider : IInspectorDataProvider
    {
        public Feature Feature => Features.ProjectResources;

        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        public readonly IResourceParentMenu ResourceParentMenu;
        
        private ResourcePathData _data;
        
        private const string PathPickerHeader = "Pick Available Path";

        /// <summary>
        /// Built once in the constructor and handed to the path picker as its default thumbnail.
        /// </summary>
        private readonly TextureFieldData _defaultViewTexture;


        public ResourcePathDataProvider(IResourceKeyframeEditor resourceKeyframeEditor,
            IResourceParentMenu resourceParentMenu, IAssetReferencesPC assetReferencesPC)
        {
            ResourceKeyframeEditor = resourceKeyframeEditor;
            ResourceParentMenu = resourceParentMenu;
            
            _defaultViewTexture = new TextureFieldData(assetReferencesPC.PathImage, new Rect(7,7,7,7), AspectRatioFitter.AspectMode.FitInParent);
        }

        public void ProvideData(InspectorData data)
        {
            // Previous data and bindings are released first. Without a target that has selected
            // objects, nothing is bound and _data stays null.
            OnDisable();

            if (!ResourceKeyframeEditor.TryGetTarget(out IResourceKeyframeTargetInfo info) || info.SelectedObjects.Count <= 0)
            {
                return;
            }

            _data = data.GetOrCreate<ResourcePathData>().Value;

            OnEnable();
        }

        private void OnEnable()
        {
            // Set before any binding, since Refresh dereferences this menu when it reads the
            // offsets.
            _data.ResourceParentMenu = ResourceParentMenu;

            _data.PickFromMenu.Value.ElementHeight.Value = 30f;
            _data.PickFromMenu.Value.ViewDefaultThumbnail = _defaultViewTexture;
            _data.PickFromMenu.Value.Selectables = _data.ResourceParentMenu.GetPaths;
            _data.PickFromMenu.Value.PickerTitle.Value = PathPickerHeader;

            // Progress is not bound here; ParentChangedTo binds it only while the parent is a
            // path.
            ResourceParentMenu.Parent.BindTo(ParentChangedTo);
            ResourceParentMenu.ClosestProgress.BindTo(ClosestProgressChangedTo);
        }

        private void OnDisable()
        {
            if (_data != null)
            {
                // The slider handlers live on the data's slider values, so they are removed before
                // the data is disposed.
                _data.DistancePercent.Value.OnValueChangedTo -= DistancePercentChangedTo;
                _data.DistanceLinear.Value.OnValueChangedTo -= DistanceLinearChangedTo;
                
                // It's important to remove the selector's selectables, or it can leak the Scene Objects that would be otherwise cleaned up.
                _data.PickFromMenu.Value.Selectables = null;
                _data.PickFromMenu.Value.OnSelected = null;
                
                _data.Dispose();
                _data = null;
            }

            ResourceParentMenu.Parent.UnBindTo(ParentChangedTo);
            // Covers the case where the last parent was a path and Progress is still bound.
            ResourceParentMenu.Progress.UnBindTo(ProgressChangedTo);
            ResourceParentMenu.ClosestProgress.UnBindTo(ClosestProgressChangedTo);
        }

        private void ParentChangedTo(MixedValue<ITransformer> parent)
        {
            _data.Refresh();
            ReadonlyFieldOverrides.RemoveOverride(_data);

            // Removed on every parent change so the path case can add them again without
            // duplicates. The sliders get their handlers back in ProgressChangedTo.
            ResourceParentMenu.Progress.UnBindTo(ProgressChangedTo);
            _data.DistancePercent.Value.OnValueChangedTo -= DistancePercentChangedTo;
            _data.DistanceLinear.Value.OnValueChangedTo -= DistanceLinearChangedTo;

            parent.TryGetValueNotNull(out ITransformer transformer);
            var path = transformer as PathObject;
            bool hasValidPath = path != null;
            if (hasValidPath)
            {
                ResourceParentMenu.Progress.BindTo(ProgressChangedTo);
            }
            else
            {
                // With no path, the sliders are zeroed while their handlers are detached, so
                // Progress is not written.
                _data.DistancePercent.Value.Value = 0;
                _data.DistanceLinear.Value.Value = 0;
            }
            
            // Example: a path named Track shows that name with a select action; mixed parents show
            // "~" and no parent shows "None".
            string pathText = hasValidPath ? path.Data.Name : parent.IsMixed ? "~" : "None";
            _data.SelectedPath.Value = new NamedAction(pathText, hasValidPath ? ResourceParentMenu.ClickSelectParent : null);

            // Dismount reuses ClickPickParent and has an action only while a path is set.
            _data.Dismount.Value = new NamedAction("Dismount", hasValidPath ? ResourceParentMenu.ClickPickParent : null);

            // Offsets stay editable only for a path object that is not destroyed.
            _data.SetInteractable(hasValidPath && !path.IsNullOrDestroyed());
            _data.DistancePercent.DataIsInteractable.Value = hasValidPath;
            _data.DistanceLinear.DataIsInteractable.Value = hasValidPath;

            // Unlike the mount picker, path selection is not switched off here.
            _data.PickFromMenu.Value.OnSelected = SetPath;

            SetActionStates();

            // Runs after SetActionStates, and AddReadonly runs only when Enforce returns non-null.
            FeatureEnforcer.Enforce(Feature, _data)
                ?.AddReadonly(nameof(_data.PickFromMenu))
                .AddReadonly(nameof(_data.Dismount))
                .AddReadonly(nameof(_data.DistancePercent))
                .AddReadonly(nameof(_data.DistanceLinear))
                .AddReadonly(nameof(_data.Position))
                .AddReadonly(nameof(_data.Rotation));
        }

        private void SetActionStates()
        {
            for (int i = 0; i < _data.PositionOffset.Count; i++)
            {
                NamedAction action = _data.PositionOffset[i];
                // Enforce changes the local by ref, so it is written back to the same index.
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
        
        private void SetPath(ISelectable selectable)
        {
            // Selections that are not PathData are ignored.
            if (selectable is PathData pathData)
            {
                ResourceParentMenu.ParentPathData.ForceSetValue(pathData);
            }
        }

        private void ProgressChangedTo(MixedValue<float> value)
        {
            // The handlers are detached while the sliders are written so these writes do not feed
            // back into Progress, then reattached below.
            _data.DistancePercent.Value.OnValueChangedTo -= DistancePercentChangedTo;
            _data.DistanceLinear.Value.OnValueChangedTo -= DistanceLinearChangedTo;

            if (value.TryGetValue(out float f))
            {
                // Example: progress 0.25 on a 40 m path in metric gives 25 percent, a Max of 40
                // and a distance of 10. FromMeters converts meters into the display unit first.
                _data.DistancePercent.Value.Value = f * 100f;

                if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out ITransformer transformer))
                {
                    if (transformer is PathObject path)
                    {
                        var meters = LocalisationPrefs.FromMeters(path.Length);
                        _data.DistanceLinear.Max.Value = (float)meters;
                        _data.DistanceLinear.Value.Value = (float)(meters * f);
                    }
                }
            }

            // Reattached even when progress is mixed; in that case the sliders keep their old
            // values.
            _data.DistancePercent.Value.OnValueChangedTo += DistancePercentChangedTo;
            _data.DistanceLinear.Value.OnValueChangedTo += DistanceLinearChangedTo;
        }
        
        private void ClosestProgressChangedTo(float value)
        {
            // NaN means there is no closest point. That case and any non-path parent fall through
            // to the fallback label.
            if (!float.IsNaN(value))
            {
                if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out ITransformer transformer))
                {
                    if (transformer is PathObject path)
                    {
                        // Example: 0.5 on a 40 m path shows "50% / " followed by 20 m, formatted
                        // to two decimals in the user's units.
                        string distance = LocalisationUnits.Displaying.DisplayDistance(value * path.Length, 2);
                        _data.Closest.Value = new NamedAction($"{value * 100f:0.##}% / {distance}", ResourceParentMenu.ClickSetClosestProgress);
                        return;
                    }
                }
            }

            // The fallback has no action and ends with the current unit suffix.
            _data.Closest.Value = new NamedAction("~% / ~"+ LocalisationUnits.Displaying.CurrentSuffix, null);
        }

        private void DistancePercentChangedTo(MixedValue<float> mixed)
        {
            if (mixed.TryGetValue(out float f))
            {
                // Example: 25 percent becomes progress 0.25. Mixed values are ignored.
                ResourceParentMenu.Progress.Value = f / 100f;
            }
        }

        private void DistanceLinearChangedTo(MixedValue<float> mixed)
        {
            if (mixed.TryGetValue(out float f))
            {
                if (ResourceParentMenu.Parent.Value.TryGetValueNotNull(out ITransformer transformer))
                {
                    if (transformer is PathObject path)
                    {
                        // The slider holds display units, so the value is turned back into meters
                        // before dividing by the path length. Example: 10 m on a 40 m path gives
                        // 0.25.
                        double meters = LocalisationPrefs.ToMeters(f);
                        
                        ResourceParentMenu.Progress.Value = (float)(meters / path.Length);
                    }
                }
            }
        }
    }
}
