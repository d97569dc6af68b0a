/// <summary>
/// Blends each rotation axis along the shortest angle. The result's DateTime is left default.
/// </summary>
public class RotationInterpolator : IInterpolator<RotationKeyFrame> {
    public RotationKeyFrame InterpolateFrames(RotationKeyFrame start, RotationKeyFrame end, double t) {
        return new RotationKeyFrame(default, Interpolation.Interpolate(start.Rotation, end.Rotation, t));
    }
}
