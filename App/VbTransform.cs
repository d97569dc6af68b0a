/*
 * Pairs a position with a rotation and exposes them as six indexed values. Indices 0 to 2 are
 * latitude, longitude and altitude; 3 to 5 are heading, pitch and roll. ToArray and FromArray use
 * this order to flatten transforms into double lists and read them back.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

[Serializable]
public struct VbTransform
{
    public VbPosition Position;
    public VbRotation Rotation;

    [JsonIgnore] public bool IsNaN => Position.IsNaN || Rotation.IsNaN;
    [JsonIgnore] public bool IsValid => Position.IsValid && Rotation.IsValid;

    public static readonly VbTransform NaN = new VbTransform(VbPosition.NaN, VbRotation.NaN);

    public double this[int i]
    {
        get
        {
            if (i >= 0 && i < 3)
            {
                return Position[i];
            }
            if (i >= 3 && i < 6)
            {
                return Rotation[i - 3];
            }
            throw new IndexOutOfRangeException();
        }
        set
        {
            if (i >= 0 && i < 3)
            {
                // Position and Rotation are fields, not properties, so their indexers write into
                // this struct in place rather than into a temporary copy.
                Position[i] = value;
            }
            else if (i >= 3 && i < 6)
            {
                Rotation[i - 3] = value;
            }
            else
            {
                throw new IndexOutOfRangeException();
            }
        }
    }

    public VbTransform(VbPosition position, VbRotation rotation)
    {
        Position = position;
        Rotation = rotation;
    }
    
    /// <summary>
    /// Gives [lat, long, alt, heading, pitch, roll].
    /// </summary>
    public double[] ToArray()
    {
        double[] output = new double[6];
        for (int i = 0; i < 6; i++)
        {
            output[i] = this[i];
        }
        return output;
    }

    public override string ToString()
    {
        return $"({nameof(Position)}={Position}, {nameof(Rotation)}={Rotation})";
    }

    public bool Equals(VbTransform other)
    {
        return Position == other.Position && Rotation == other.Rotation;
    }
    
    public override bool Equals(object obj)
    {
        if (obj is VbTransform value)
        {
            return Equals(value);
        }
        return false;
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(Position, Rotation);
    }
    
    public static bool operator ==(VbTransform a, VbTransform b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(VbTransform a, VbTransform b)
    {
        return !a.Equals(b);
    }

    /// <summary>
    /// Reads up to six values starting at startIndex. From a list of 8 with startIndex 4, indices 4
    /// to 7 fill latitude through pitch, and roll stays 0. If the list is reported null or empty,
    /// the result is all zeros.
    /// </summary>
    public static VbTransform FromArray(IList<double> list, int startIndex)
    {
        VbTransform output = default;
        if (!list.IsNullOrEmpty())
        {
            for (int i = 0; i < 6 && startIndex + i < list.Count; i++)
            {
                output[i] = list[startIndex + i];
            }
        }

        return output;
    }
    
    /// <summary>
    /// Compare two transforms with approximate float equality, useful when tested values may have been retrieved from non-determinism sources
    /// </summary>
    public bool ApproximatelyEquals(VbTransform other, double epsilon = 1e-10)
    {
        // Both the position and the rotation must pass the same epsilon, component by component.
        return Position.ApproximatelyEquals(other.Position, epsilon) && 
               Rotation.ApproximatelyEquals(other.Rotation, epsilon);
    }
}
