/*
 * LocationMarker is a mutable marker whose Name and Transform setters raise change events. It
 * clones by value and is equal by name and transform. The quality extensions map a
 * VisibilitySetQuality value to a fraction by dividing its integer by ten, and map a nullable
 * float back the same way.
 */
using System;

// ReSharper disable once InconsistentNaming
public class LocationMarker : ILocationMarker
{
    public string SelectableName => Name;
    public string SelectableType => "Image Target";

    string _name;
    VbTransform _transform;

    public event System.Action<string> OnNameChanged;
    public event System.Action<VbTransform> OnTransformChanged;

    public string Name
    {
        get => _name;
        set
        {
            _name = value;
            OnNameChanged?.Invoke(value);
        }
    }

    public VbTransform Transform
    {
        get => _transform;
        set
        {
            _transform = value;
            OnTransformChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// The constructor goes through the setters, but no handlers can be attached yet, so no events
    /// fire.
    /// </summary>
    public LocationMarker(string name, VbTransform transform)
    {
        Name = name;
        Transform = transform;
    }

    public override string ToString()
    {
        return $"{nameof(LocationMarker)}({Name} at {Transform})";
    }

    /// <summary>
    /// The clone gets the same name and transform but none of the event subscribers.
    /// </summary>
    public LocationMarker Clone() => new LocationMarker(_name, _transform);
    ILocationMarker ILocationMarker.Clone() => Clone();

    public override bool Equals(object other)
    {
        return other is ILocationMarker marker && Equals(marker);
    }

    public bool Equals(ILocationMarker other)
    {
        if (_name != other.Name)
        {
            return false;
        }

        // Equal names with equal transforms match; otherwise only two NaN transforms still count
        // as equal.
        if (_transform == other.Transform)
        {
            return true;
        }

        return _transform.IsNaN && other.Transform.IsNaN;
    }

    public override int GetHashCode() => base.GetHashCode();
}

public static class VisibilitySetQualityExtensions
{
    /// <summary>
    /// Example: quality 7 gives 0.7. In the other direction, 0.25 gives Math.Round(2.5), which is 2
    /// under the default round-half-to-even, and null is treated as 1, giving 10.
    /// </summary>
    public const float ScalingFactor = 10;

    /// <summary>
    /// Converts enum to float [0-1]
    /// </summary>
    public static float ToFloat(this VisibilitySetQuality quality) => (int)quality / ScalingFactor;

    /// <summary>
    /// Converts a float [0-1] to the rounded enum zero -> 10
    /// </summary>
    public static VisibilitySetQuality ToVisibilitySetQuality(this float? aFloat) =>
        (VisibilitySetQuality)Math.Round((aFloat ?? 1) * ScalingFactor);
}
