using System;
using System.Collections.Generic;

/// <summary>
/// A keyframe with a dictionary of all of the animation keys, and their progress (0-1) percentage for the frame
/// </summary>
public class AnimationStateKeyFrame : KeyFrame<AnimationStateKeyFrame> {

    /// <summary>
    /// Progress values are expected in 0–1.
    /// </summary>
    public Dictionary<string, float> AnimationKeys = new Dictionary<string, float>();

    public AnimationStateKeyFrame() { }

    public AnimationStateKeyFrame(DateTime dateTime, Dictionary<string, float> animationKeys) : base(dateTime) {
        // Keeps the given dictionary instance without copying it.
        AnimationKeys = animationKeys;
    }
    public AnimationStateKeyFrame(AnimationStateKeyFrame copy) : base(copy) {
        AnimationKeys = new Dictionary<string, float>(copy.AnimationKeys);
    }

    public override AnimationStateKeyFrame Copy() {
        return new AnimationStateKeyFrame(this);
    }

    /// <summary>
    /// Shares update's dictionary instead of copying it, unlike the copy constructor.
    /// </summary>
    public override void UpdateFrom(AnimationStateKeyFrame update) {
        AnimationKeys = update.AnimationKeys;
    }
}
