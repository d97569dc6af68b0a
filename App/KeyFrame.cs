/*
 * Base for keyframes: a timestamp plus to/from interpolation flags. Keyframes compare by their
 * timestamps so they can be sorted chronologically.
 */
using System;

public struct InterpolationSettings {
    public bool to;
    public bool from;

    public InterpolationSettings(bool to, bool from) {
        this.to = to;
        this.from = from;
    }
}

public abstract class KeyFrame : IComparable, IComparable<KeyFrame> {
    public WrappedDateTime DateTime;
    public InterpolationSettings Interpolate;

    protected KeyFrame() { }

    protected KeyFrame(DateTime dateTime) {
        DateTime = dateTime;
        // The timed constructor enables both flags. The parameterless one leaves both false.
        Interpolate.from = true;
        Interpolate.to = true;
    }

    /// <summary>
    /// Chaining sets both flags true first, and then the copy's flags overwrite them.
    /// </summary>
    protected KeyFrame(KeyFrame copy) : this(copy.DateTime) {
        Interpolate = copy.Interpolate;
    }

    public int CompareTo(object? obj) {
        // Any keyframe sorts after null. A non-keyframe argument throws.
        if (obj == null) {
            return 1;
        }

        if (obj is KeyFrame keyFrame) {
            return CompareTo(keyFrame);
        }
        throw new ArgumentException("Object is not a KeyFrame");
    }

    public int CompareTo(KeyFrame? other) {
        if (other == null) {
            return 1;
        }
        return ((System.DateTime)DateTime).CompareTo((System.DateTime)other.DateTime);
    }
}
