/*
 * Poses a Unity Animation by writing each clip's normalized time and sampling it, instead of
 * letting clips play. Each state is frozen at zero speed and clamped. Defaults come from zero
 * passed through the resource's step snapping, then from the resource's default animation state,
 * and Reset pushes them into every state and into CurrentClipValues. A blend between two poses
 * copies each clip under a "#2" name as a second layer weighted by t. A later single-pose call
 * turns that layer off. Each public setter ends in Apply, which samples and then runs the
 * constraints.
 */
using System.Collections.Generic;
using UnityEngine;
using TELSANIA.Resources;

public class AnimationController : IAnimationController {
  /// <summary>
  /// Marks the copy of a clip that serves as the second blend layer. Reset gives such states weight
  /// 0, and GetFirstLayerClipValues leaves them out.
  /// </summary>
  public const string SecondLayerSuffix = "#2";

  public readonly Animation Animation;
  public readonly ResourceData Resource;
  public readonly ResourceConstraintSet Constraints;

  public Dictionary<string, float> DefaultClipValues { get; } = new();
  public Dictionary<string, float> CurrentClipValues { get; } = new();

  /// <summary>
  /// Set by the two-pose SetAnimationState and cleared by the one-pose overload, which then
  /// restores first-layer weights.
  /// </summary>
  private bool _hasSecondLayer;

  public AnimationController(Animation animation, ResourceData resource,
    ResourceConstraintSet constraints) {
    Animation = animation;
    Resource = resource;
    Constraints = constraints;

    // With the component disabled, poses change only through the explicit Sample calls in Apply.
    Animation.enabled = false;
    foreach (AnimationState state in Animation) {
      var clipName = state.clip.name;
      var normalizedTime = 0f;
      SnapToClosestStep(clipName, ref normalizedTime);
      DefaultClipValues[clipName] = normalizedTime;
    }

    // The unsigned casts reject negative and too-large indices in one comparison; -1 becomes
    // 4294967295, which fails the check.
    if (resource != null && resource.AnimationStates != null &&
        (uint) resource.DefaultAnimationState < (uint) resource.AnimationStates.Count) {
      var defaultState = resource.AnimationStates[resource.DefaultAnimationState];
      defaultState.GetValues(Resource, DefaultClipValues);
    }

    Reset();
  }

  public void Reset() {
    foreach (AnimationState state in Animation) {
      var clip = state.clip.name;
      // A clip missing from the defaults gets 0, because TryGetValue leaves the out value at its
      // default.
      DefaultClipValues.TryGetValue(clip, out var normalizedTime);
      state.normalizedTime = normalizedTime;
      // Second-layer copies start silent, and first-layer clips start at full weight.
      state.weight = clip.EndsWith(SecondLayerSuffix) ? 0 : 1;
      Reset(state);
      CurrentClipValues[clip] = normalizedTime;
    }

    Apply();
  }

  /// <summary>
  /// Zero speed stops the state from advancing, ClampForever holds it at its ends, and enabling it
  /// lets Sample include it.
  /// </summary>
  private void Reset(AnimationState state) {
    state.normalizedSpeed = 0;
    state.enabled = true;
    state.wrapMode = WrapMode.ClampForever;
  }

  public void SetClipNormalizedTime(string clipName, float normalizedTime) {
    SetClipNormalizedTimeUnsampled(clipName, normalizedTime, true);
    Apply();
  }

  public void SetAnimationState(Dictionary<string, float> clipNormalizedTimes) {
    // Null or empty input changes nothing, and Apply is not called.
    if (clipNormalizedTimes.IsNullOrEmpty()) return;

    foreach ((string key, var value) in clipNormalizedTimes)
      SetClipNormalizedTimeUnsampled(key, value, true);

    // After a blend the "#2" copies still carry weight t. Only clips named in this pose are
    // restored to full first-layer weight with their copies disabled.
    if (_hasSecondLayer) {
      _hasSecondLayer = false;
      foreach ((string pos1ClipName, var pos1NormalizedTime) in clipNormalizedTimes) {
        AnimationState state1Pos1 = Animation[pos1ClipName];
        if (state1Pos1 != null)
          state1Pos1.weight = 1;

        AnimationState state2Pos1 = Animation[pos1ClipName + SecondLayerSuffix];
        if (state2Pos1 != null) {
          state2Pos1.weight = 0;
          state2Pos1.enabled = false;
        }
      }
    }

    Apply();
  }

  /// <summary>
  /// A t of 0 shows beforePose and 1 shows afterPose. For example, t = 0.25 gives each first-layer
  /// state weight 0.75 and its copy 0.25.
  /// </summary>
  public void SetAnimationState(Dictionary<string, float> beforePose,
      Dictionary<string, float> afterPose, float t) {
    if (beforePose.IsNullOrEmpty() || afterPose.IsNullOrEmpty()) return;

    _hasSecondLayer = true;

    foreach ((string pos1ClipName, var pos1NormalizedTime) in beforePose) {
      // Skipping suffixed keys prevents "#2#2" copies.
      if (pos1ClipName.EndsWith(SecondLayerSuffix)) continue;

      // A clip absent from afterPose keeps its before time, so the blend leaves it still.
      if (!afterPose.TryGetValue(pos1ClipName, out var pos2NormalizedTime))
        pos2NormalizedTime = pos1NormalizedTime;

      AnimationState state1Pos1 = SetClipNormalizedTimeUnsampled(pos1ClipName, pos1NormalizedTime, true);

      var pos2ClipName = pos1ClipName + SecondLayerSuffix;
      // Each copy is created once, on first blend, and frozen like the original.
      if (Animation[pos2ClipName] == null) {
        Animation.AddClip(state1Pos1.clip, pos2ClipName);
        Reset(Animation[pos2ClipName]);
      }

      // Passing false keeps CurrentClipValues holding only the before pose, so
      // GetFirstLayerClipValues returns beforePose times during a blend.
      AnimationState state2Pos1 = SetClipNormalizedTimeUnsampled(pos2ClipName, pos2NormalizedTime, false);
      state2Pos1.enabled = true;
      state1Pos1.weight = 1 - t;
      state2Pos1.weight = t;
    }

    Apply();
  }

  /// <summary>
  /// Returns null for a clip name the Animation lacks, and writes nothing.
  /// </summary>
  private AnimationState SetClipNormalizedTimeUnsampled(string clipName,
      float normalizedTime, bool setCurrentClipValue) {
    AnimationState state = Animation[clipName];
    if (state != null) {
      SnapToClosestStep(clipName, ref normalizedTime);
      state.normalizedTime = normalizedTime;
      if (setCurrentClipValue)
        CurrentClipValues[clipName] = normalizedTime;
    }

    return state;
  }

  /// <summary>
  /// Without a resource or step data the time is left as given. Otherwise an index of zero or more
  /// from the step list replaces the time with that step's normalized time.
  /// </summary>
  private void SnapToClosestStep(string clipName, ref float normalizedTime) {
    if (Resource == null) return;

    ResourceData.ResourceAnimationInfo info = Resource.GetAnimation(clipName);
    if (info != null && info.HasSteps) {
      var index = info.Steps.IndexOf(normalizedTime);
      if (index >= 0)
        normalizedTime = info.Steps.GetNormalizedTime(index);
    }
  }

  /// <summary>
  /// Constraints run after Sample so they act on the freshly sampled pose.
  /// </summary>
  private void Apply() {
    Animation.Sample();
    ApplyConstraints();
  }

  public void ApplyConstraints() {
    Constraints?.Apply();
  }

  /// <summary>
  /// Returns a fresh copy, without "#2" entries, that callers may change.
  /// </summary>
  public Dictionary<string, float> GetFirstLayerClipValues() {
    var output = new Dictionary<string, float>();
    foreach ((string clipName, var normalizedTime) in CurrentClipValues)
      if (!clipName.EndsWith(SecondLayerSuffix))
        output.Add(clipName, normalizedTime);

    return output;
  }
}
