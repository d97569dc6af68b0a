using System;

/// <summary>
/// A keyframe which has an attachd date time and the value at the time.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class KeyFrame<T> : KeyFrame where T : KeyFrame<T>, new() {
    public abstract T Copy();

    /// <summary>
    /// Takes only the value and leaves DateTime and Interpolate as they are.
    /// </summary>
    public abstract void UpdateFrom(T keyFrame);

    protected KeyFrame() { }

    protected KeyFrame(DateTime dateTime) : base(dateTime) { }

    public KeyFrame(T copy) : base(copy) { }

    /// <summary>
    /// The copy keeps the Interpolate flags and changes only the time.
    /// </summary>
    public T CopyToDateTime(DateTime dateTime) {
        var copy = Copy();
        copy.DateTime = dateTime;
        return copy;
    }
}
