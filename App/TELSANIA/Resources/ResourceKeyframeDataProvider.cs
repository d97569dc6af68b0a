/*
 * Fills a resource animation panel from the keyframe editor's current target. The panel shows the
 * task name, the resource name, a dropdown of named animation states and one slider per
 * first-layer clip. ProvideData clears the shared dropdown and slider tables, merges clip values
 * across all selected objects, builds the controls, and registers RefreshAnimations once on the
 * editor's revert and target events. Moving a slider or picking a state writes clip times to every
 * selected object that has an animation controller, raises the editor's modification count and
 * reapplies animations at the timeline's current date. RefreshAnimations then re-syncs the
 * existing controls to the objects without rebuilding them, or clears the panel when nothing is
 * selected.
 */
using Deets;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace TELSANIA.Resources
{
    /// <summary>
    /// Task, Resource and State are reflected fields. Animations is marked HideField and is instead
    /// appended by GetFields, so the number of clip sliders can vary from one target to the next.
    /// </summary>
    public class ResourceKeyframeData : IInspectorItemData
    {
        public string Task;
        public string Resource;
        public DropdownFieldData State;

        [HideField]
        public List<EventfulField> Animations = new List<EventfulField>();

        public string PanelName => "Resource Animation";

        public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourceAnimation;

        public IEnumerator<EventfulField> GetFields()
        {
            foreach (var field in EventfulField.GetFields(this))
            {
                yield return field;
            }

            // An empty Animations list adds nothing after the reflected fields.
            if (Animations.IsNullOrEmpty())
            {
                yield break;
            }
            for (var i = 0; i < Animations.Count; i++)
            {
                yield return Animations[i];
            }
        }
    }

    /// <summary>
    /// Feeds the resource animation panel for the objects selected in the keyframe editor. State
    /// dropdown and per-clip sliders drive their animation clips.
    /// </summary>
    public class ResourceKeyframeDataProvider : IInspectorDataProvider, IDisposable
    {
        /// <summary>
        /// Kept so UpdateAnimationStates can detach and reattach the same delegate around its own
        /// writes to the dropdown.
        /// </summary>
        public DropdownFieldData DropdownData = null;
        public Action<int> DropdownAction = null;
        /// <summary>
        /// Both tables are keyed by clip name and filled together in AddAnimationSlider.
        /// UpdateAnimationSliders syncs a clip only when it finds an entry in both.
        /// </summary>
        public readonly Dictionary<string, AnimationFieldData> SliderDatas = new Dictionary<string, AnimationFieldData>();
        public readonly Dictionary<string, Action<float>> SliderActions = new Dictionary<string, Action<float>>();
        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        public readonly IDistributableObjects DistributableObjects;
        public readonly IProjectTimeline ProjectTimeline;
        public Feature Feature => Features.ProjectResources;
        /// <summary>
        /// Set only after ProvideData passes the target check and before RefreshAnimations is
        /// registered, so RefreshAnimations, which runs only from those handlers, can read it.
        /// </summary>
        private EventfulValue<ResourceKeyframeData> _data;
        private bool _hasRegisteredOnRevert;

        public ResourceKeyframeDataProvider(IResourceKeyframeEditor resourceKeyframeEditor, IDistributableObjects distributableObjects, IProjectTimeline projectTimeline)
        {
            ResourceKeyframeEditor = resourceKeyframeEditor;
            DistributableObjects = distributableObjects;
            ProjectTimeline = projectTimeline;
        }

        public void Dispose()
        {
            // The flag keeps revert and target handlers from being removed when never added, or
            // added twice.
            if (_hasRegisteredOnRevert)
            {
                _hasRegisteredOnRevert = false;
                ResourceKeyframeEditor.OnRevert -= RefreshAnimations;
                ResourceKeyframeEditor.Target.OnValueChanged -= RefreshAnimations;
            }
        }

        public void ProvideData(InspectorData data)
        {
            // The tables are cleared before the target check, so an empty selection leaves no
            // controls from the previous target for later refreshes to touch.
            DropdownData = null;
            DropdownAction = null;
            SliderDatas.Clear();
            SliderActions.Clear();
            // With no target or an empty selection, handlers are detached and the panel left
            // unfilled.
            if (!ResourceKeyframeEditor.TryGetTarget(out var keyFrameTarget) ||
                keyFrameTarget.SelectedObjects.Count <= 0)
            {
                Dispose();
                return;
            }

            // The wrapper is kept, not just its value, so the clearing branch of RefreshAnimations
            // can raise InvokeOnValueChanged on it.
            _data = data.GetOrCreate<ResourceKeyframeData>();
            var keyframeData = _data.Value;
            keyframeData.Task = keyFrameTarget.ResourceAssignment.Task.Name;
            // Resource is set only when the target has resource data.
            if (keyFrameTarget.ResourceData is { } resourceData)
                keyframeData.Resource = resourceData.Name;
            // States and sliders are built from one merged set of clip values, so the initial
            // state choice matches the initial slider positions.
            AddAnimation(keyFrameTarget, keyframeData);
            // Repeated ProvideData calls keep a single registration. A Dispose from an empty
            // selection resets the flag, so the next non-empty selection registers again.
            if (!_hasRegisteredOnRevert)
            {
                _hasRegisteredOnRevert = true;
                ResourceKeyframeEditor.OnRevert += RefreshAnimations;
                ResourceKeyframeEditor.Target.OnValueChanged += RefreshAnimations;
            }
        }

        private void RefreshAnimations()
        {
            // A clip whose values differ between objects arrives as -1, and its slider is set to
            // -1.
            if (ResourceKeyframeEditor.TryGetTarget(out var keyFrameTarget) &&
                keyFrameTarget.SelectedObjects.Count > 0)
            {
                var clipValues = ObjectPool.AcquireDictionary<string, float>();
                GatherClipValues(keyFrameTarget, clipValues);
                UpdateAnimationSliders(keyFrameTarget, clipValues);
                UpdateAnimationStates(keyFrameTarget, clipValues);
                ObjectPool.Release(clipValues);
            }
            else
            {
                // Mirrors the reset in ProvideData but also empties State and Animations, then
                // notifies listeners of _data so the panel shows the cleared state.
                DropdownData = null;
                DropdownAction = null;
                SliderDatas.Clear();
                SliderActions.Clear();
                _data.Value.State = null;
                _data.Value.Animations.Clear();
                _data.InvokeOnValueChanged();
            }
        }

        private void AddAnimation(IResourceKeyframeTargetInfo keyFrameTarget, ResourceKeyframeData keyframeData)
        {
            var clipValues = ObjectPool.AcquireDictionary<string, float>();
            GatherClipValues(keyFrameTarget, clipValues);
            AddAnimationStates(keyFrameTarget, keyframeData, clipValues);
            AddAnimationSliders(keyFrameTarget, keyframeData, clipValues);
            ObjectPool.Release(clipValues);
        }

        /// <summary>
        /// Merges first-layer clip values across the selected objects. A clip whose value differs
        /// between objects becomes -1. Example: 0.5 and 0.5 stay 0.5, but 0.5 and 0.8 give -1.
        /// </summary>
        private void GatherClipValues(IResourceKeyframeTargetInfo targetInfo, Dictionary<string, float> clipValues)
        {
            foreach (var objectInfo in targetInfo.SelectedObjects)
            {
                // Objects without an animation controller are skipped and add no clip values.
                var animationController = objectInfo?.Object?.AnimationController;
                if (animationController == null) continue;
                var values = animationController.GetFirstLayerClipValues();
                // The callers always pass a pooled dictionary, so this branch does not run for
                // them; the new dictionary would stay local anyway.
                if (clipValues == null)
                {
                    clipValues = new Dictionary<string, float>(values);
                    continue;
                }
                foreach (var pair in values)
                {
                    // A clip stays at its first value until another object disagrees, and -1
                    // sticks once set. Example: A has lift 0.5, B has lift 0.8 and tilt 0.2,
                    // giving lift -1 and tilt 0.2.
                    if (clipValues.TryGetValue(pair.Key, out var val))
                    {
                        if (val != -1 && val != pair.Value)
                            clipValues[pair.Key] = -1;
                        continue;
                    }
                    // A clip found on only some objects keeps the value from the first object that
                    // has it.
                    clipValues.Add(pair.Key, pair.Value);
                }
            }
        }

        private void AddAnimationStates(IResourceKeyframeTargetInfo keyFrameTarget, ResourceKeyframeData keyframeData, Dictionary<string, float> clipValues)
        {
            // With no resource data or no states, DropdownData stays null and
            // UpdateAnimationStates later returns early.
            if (keyFrameTarget.ResourceData is not { } resourceData || resourceData.AnimationStates.Count <= 0)
                return;
            var currentIndex = -1;
            var stateNames = new List<string>();
            for (var i = 0; i < resourceData.AnimationStates.Count; i++)
            {
                var state = resourceData.AnimationStates[i];
                stateNames.Add(state.Name);
                // The first matching state wins; with no match the dropdown shows its "Custom"
                // label.
                if (currentIndex < 0 && state.IsCurrentState(clipValues, resourceData))
                    currentIndex = i;
            }
            // The lambda captures keyFrameTarget and resourceData, so it acts on the target that
            // was current when the panel was built.
            DropdownAction = (int index) =>
            {
                // Out-of-range indices, including -1 for no state, are ignored.
                if (index < 0 || index >= resourceData.AnimationStates.Count)
                    return;
                var state = resourceData.AnimationStates[index];
                if (state == null) return;
                var values = ObjectPool.AcquireDictionary<string, float>();
                state.GetValues(resourceData, values);
                foreach (var (key, value) in values)
                {
                    SetAnimationValue(keyFrameTarget, key, value);
                    // Slider values are set with their handlers attached, so each slider also
                    // re-applies its clip and recomputes the state.
                    if (SliderDatas.TryGetValue(key, out var slider))
                    {
                        slider.Slider.Value = value;
                    }
                }
                ObjectPool.Release(values);
                // This comes on top of the increment inside each SetAnimationValue call, so
                // choosing a state raises the count at least once per clip, plus once more.
                ResourceKeyframeEditor.KeyframeModificationCount.Value++;
            };
            DropdownData = new DropdownFieldData(currentIndex, stateNames, placeholder: "Custom");
            // The handler is attached after the constructor sets the initial index, so building
            // the dropdown does not apply a state.
            DropdownData.SelectedIndex.OnValueChangedTo += DropdownAction;
            keyframeData.State = DropdownData;
        }

        private void AddAnimationSliders(IResourceKeyframeTargetInfo keyFrameTarget, ResourceKeyframeData keyframeData, Dictionary<string, float> clipValues)
        {
            // One slider per merged clip, in the dictionary's enumeration order.
            if (clipValues is not { } dictionary) return;
            foreach (var pair in dictionary)
            {
                AddAnimationSlider(keyFrameTarget, keyframeData, pair.Key, pair.Value);
            }
        }

        private void AddAnimationSlider(IResourceKeyframeTargetInfo keyFrameTarget, ResourceKeyframeData keyframeData, string name, float value)
        {
            // Clip names ending in "#2" are taken to be second-layer clips and get no slider.
            if (name.EndsWith("#2"))
            {
                Log.Warning("Ignoring second layer animation: " + name);
                return;
            }

            // The null-conditional passes a null animation when the target has no resource data. A
            // mixed clip starts its slider at -1.
            var data = new AnimationFieldData(keyFrameTarget?.ResourceData?.GetAnimation(name), value);
            // After a slider moves, the state dropdown is recomputed because the clip mix may now
            // match a named state or none.
            void Action(float val)
            {
                SetAnimationValue(keyFrameTarget, name, val);
                var clipValues = ObjectPool.AcquireDictionary<string, float>();
                GatherClipValues(keyFrameTarget, clipValues);
                UpdateAnimationStates(keyFrameTarget, clipValues);
                ObjectPool.Release(clipValues);
            }
            data.Slider.OnValueChangedTo += Action;
            // Dictionary.Add would throw on a duplicate name. That cannot happen here, because the
            // names are keys of one dictionary and the tables are cleared on each ProvideData.
            SliderDatas.Add(name, data);
            SliderActions.Add(name, Action);
            keyframeData.Animations.Add(EventfulField.Create(name, data));
        }

        private void SetAnimationValue(IResourceKeyframeTargetInfo keyFrameTarget, string key, float normalizedTime)
        {
            // Only objects whose clip was actually set are collected and passed to
            // ApplyAnimations. The pooled list is released afterwards.
            var objects = ObjectPool.AcquireList<IDistributableObject>();
            foreach (var objectInfo in keyFrameTarget.SelectedObjects)
            {
                var animationController = objectInfo?.Object?.AnimationController;
                if (animationController == null) continue;
                animationController.SetClipNormalizedTime(key, normalizedTime);
                objects.Add(objectInfo.Object);
            }
            // Every clip change bumps the modification count, then reapplies animations at the
            // timeline's current time.
            ResourceKeyframeEditor.KeyframeModificationCount.Value++;
            DistributableObjects.ApplyAnimations(ProjectTimeline.CurrentDateTime, objects);
            ObjectPool.Release(objects);
        }

        private void UpdateAnimationSliders(IResourceKeyframeTargetInfo keyFrameTarget, Dictionary<string, float> clipValues)
        {
            foreach (var pair in clipValues)
            {
                var (key, val) = pair;
                // Clips without a slider, such as the skipped "#2" clips, are passed over.
                if (!SliderDatas.TryGetValue(key, out var data) ||
                    !SliderActions.TryGetValue(key, out var sliderAction)) continue;
                // The slider's handler is detached so syncing from the model does not write the
                // value back to the objects.
                data.Slider.OnValueChangedTo -= sliderAction;
                data.Slider.Value = val;
                data.Slider.OnValueChangedTo += sliderAction;
            }
        }

        private void UpdateAnimationStates(IResourceKeyframeTargetInfo keyFrameTarget, Dictionary<string, float> clipValues)
        {
            if (DropdownData is not { } dropdownData 
                || keyFrameTarget.ResourceData is not { } resourceData 
                || resourceData.AnimationStates.Count <= 0)
                return;
            // Uses the same first-match rule as AddAnimationStates. It stays -1 when no state
            // matches, which shows the "Custom" placeholder.
            var index = -1;
            for (var i = 0; i < resourceData.AnimationStates.Count; i++)
            {
                if (!resourceData.AnimationStates[i].IsCurrentState(clipValues, resourceData)) continue;
                index = i;
                break;
            }
            // The dropdown is set with its action detached so reflecting the state does not apply
            // it again.
            dropdownData.SelectedIndex.OnValueChangedTo -= DropdownAction;
            dropdownData.SelectedIndex.Value = index;
            dropdownData.SelectedIndex.OnValueChangedTo += DropdownAction;
        }
    }
}
