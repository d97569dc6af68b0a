/*
 * Blends two animation-state keyframes by linearly interpolating each key's progress value. The
 * new keyframe gets a default DateTime, not a time between the two frames.
 */
using System.Collections.Generic;

public class AnimationStateInterpolator : IInterpolator<AnimationStateKeyFrame> {
    public AnimationStateKeyFrame InterpolateFrames(AnimationStateKeyFrame start, AnimationStateKeyFrame end, double t) {
        return new AnimationStateKeyFrame(default, Interpolate(start.AnimationKeys, end.AnimationKeys, t));
    }

    public static Dictionary<string, float> Interpolate(Dictionary<string, float> start, Dictionary<string, float> end, double t) {
        if (start == null) {
            if (end == null)
                return null;
            return new Dictionary<string, float>(end);
        }

        var interpolated = new Dictionary<string, float>(start);

        // Only keys found in both dictionaries are blended. Keys only in start keep their start
        // value, and keys only in end are dropped. For example, start {a:0, b:1}, end {a:1, c:1}
        // and t=0.5 give {a:0.5, b:1}.
        foreach (var (key, value) in end) {
            if (interpolated.TryGetValue(key, out var animValue)) {
                interpolated[key] = Interpolation.Interpolate((float)t, animValue, value);
            }
        }

        return interpolated;
    }
}
