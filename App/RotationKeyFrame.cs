using System;

/// <summary>
/// A keyframe of Live As-Built data.
///
/// Contains:
/// <list type="bullet">
/// <item><seealso cref="DateTime"/>, calculated from unix time</item>
/// <item><seealso cref="Rotation"/></item>
/// </list>
/// </summary>
public class RotationKeyFrame : KeyFrame<RotationKeyFrame> {
    public VbRotation Rotation;

    public RotationKeyFrame() {
    }

    /// <summary>
    /// The base constructor takes the keyframe time. This one holds only the rotation.
    /// </summary>
    public RotationKeyFrame(DateTime dateTime, VbRotation rotation) : base(dateTime) {
        Rotation = rotation;
    }

    public RotationKeyFrame(RotationKeyFrame copy) : base(copy) {
        Rotation = copy.Rotation;
    }

    public override RotationKeyFrame Copy() => new(this);

    /// <summary>
    /// Takes only the rotation. The keyframe's own time is left unchanged.
    /// </summary>
    public override void UpdateFrom(RotationKeyFrame update) {
        Rotation = update.Rotation;
    }
}
