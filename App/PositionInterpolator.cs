/// <summary>
/// Blends positions component-wise through Interpolation. The result's DateTime is left default.
/// </summary>
public class PositionInterpolator : IInterpolator<PositionKeyFrame> {
    public PositionKeyFrame InterpolateFrames(PositionKeyFrame start, PositionKeyFrame end, double t) {
        return new PositionKeyFrame(default, Interpolation.Interpolate(start.Position, end.Position, t));
    }
}
