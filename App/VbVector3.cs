/*
 * A float 3-vector with direction constants, exact equality, add, subtract and scale, and
 * component-wise Min and Max. VbBounds uses these to keep its corners. AccumulateMixedValue merges
 * values from several sources, marking components that disagree as NaN.
 */
using System;
using System.Linq;

[Serializable]
public struct VbVector3
{
    public float x;

    public float y;

    public float z;

    public static readonly VbVector3 Zero = new VbVector3(0, 0, 0);

    public static readonly VbVector3 One = new VbVector3(1f, 1f, 1f);

    public static readonly VbVector3 Right = new VbVector3(1f, 0, 0);

    public static readonly VbVector3 Left = new VbVector3(-1f, 0, 0);

    public static readonly VbVector3 Up = new VbVector3(0, 1f, 0);

    public static readonly VbVector3 Down = new VbVector3(0, -1f, 0);

    public static readonly VbVector3 Forward = new VbVector3(0, 0, 1f);

    public static readonly VbVector3 Back = new VbVector3(0, 0, -1f);

    public VbVector3(float x, float y, float z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public override string ToString()
    {
        return $"{nameof(VbVector3)}({x}, {y}, {z})";
    }
    
    public override bool Equals(object obj)
    {
        if (obj is VbVector3 value)
        {
            return Equals(value);
        }
        return false;
    }

    public bool Equals(VbVector3 value)
    {
        return x == value.x && y == value.y && z == value.z;
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z);
    }
    
    public static bool operator ==(VbVector3 a, VbVector3 b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(VbVector3 a, VbVector3 b)
    {
        return !a.Equals(b);
    }

    // Each vector component has to be treated separately when mixed
    public void AccumulateMixedValue(VbVector3 value, bool first)
    {
        // The first call copies the value; later calls set every differing component to NaN.
        // (1,2,3) followed by (1,5,3) gives (1,NaN,3). NaN never equals anything, so a mixed
        // component stays NaN.
        if (first)
        {
            this = value;
            return;
        }

        if (x != value.x)
        {
            x = float.NaN;
        }

        if (y != value.y)
        {
            y = float.NaN;
        }

        if (z != value.z)
        {
            z = float.NaN;
        }
    }

    public static VbVector3 operator +(VbVector3 a, VbVector3 b)
    {
        return new VbVector3(a.x + b.x, a.y + b.y, a.z + b.z);
    }

    public static VbVector3 operator -(VbVector3 a, VbVector3 b)
    {
        return new VbVector3(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    /// <summary>
    /// Only the vector-times-scalar order is defined.
    /// </summary>
    public static VbVector3 operator *(VbVector3 v, float scalar)
    {
        return new VbVector3(v.x * scalar, v.y * scalar, v.z * scalar);
    }

    /// <summary>
    /// Math.Min and Math.Max return NaN when either float is NaN, so a NaN component spreads into
    /// bounds.
    /// </summary>
    public static VbVector3 Min(VbVector3 a, VbVector3 b)
    {
        return new VbVector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z));
    }

    public static VbVector3 Max(VbVector3 a, VbVector3 b)
    {
        return new VbVector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z));
    }
}
