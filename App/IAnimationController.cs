/*
 * Contract for driving animation clips by normalized time keyed by clip name: it reads default,
 * current and first-layer values, sets a state from one pose or from two poses and a factor t,
 * resets, and applies constraints.
 */
using System.Collections.Generic;
using UnityEngine;

public interface IAnimationController
{
    Dictionary<string, float> DefaultClipValues { get; }
    Dictionary<string, float> CurrentClipValues { get; }
    Dictionary<string, float> GetFirstLayerClipValues();
    void ApplyConstraints();
    void Reset();
    void SetAnimationState(Dictionary<string, float> clipNormalizedTimes);
    void SetAnimationState(Dictionary<string, float> beforePose, Dictionary<string, float> afterPose, float t);
    void SetClipNormalizedTime(string clipName, float normalizedTime);
}
