using System;

/// <summary>
/// A keyframe of Live As-Built data.
///
/// Contains:
/// <list type="bullet">
/// <item><seealso cref="DateTime"/>, calculated from unix time</item>
/// <item><seealso cref="Position"/></item>
/// </list>
/// </summary>
public class PositionKeyFrame : KeyFrame<PositionKeyFrame> {
    public VbPosition Position;

    public PositionKeyFrame() {
    }

    public PositionKeyFrame(DateTime dateTime, VbPosition position) : base(dateTime) {
        Position = position;
    }

    public PositionKeyFrame(PositionKeyFrame copy) : base(copy) {
        Position = copy.Position;
    }

    /// <summary>
    /// Uses the copy constructor, so the copy carries both the base time and the position.
    /// </summary>
    public override PositionKeyFrame Copy() => new(this);

    /// <summary>
    /// Takes only the position from the update. The keyframe's own time, held by the base, is left
    /// unchanged.
    /// </summary>
    public override void UpdateFrom(PositionKeyFrame update) {
        Position = update.Position;
    }
}
