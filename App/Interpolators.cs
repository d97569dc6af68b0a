/// <summary>
/// Shared single instances of each keyframe interpolator. None of these classes holds state, so one
/// instance per keyframe type can be reused everywhere.
/// </summary>
public static class Interpolators {
    public static readonly IInterpolator<PositionKeyFrame> PositionInterpolator = new PositionInterpolator();
    public static readonly IInterpolator<RotationKeyFrame> RotationInterpolator = new RotationInterpolator();
    public static readonly IInterpolator<AnimationStateKeyFrame> AnimationStateInterpolator = new AnimationStateInterpolator();
    public static readonly IInterpolator<ProjectTimeKeyFrame> ProjectTimeInterpolator = new ProjectTimeInterpolator();
}
