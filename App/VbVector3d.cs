/*
 * A double 3-vector whose equality uses a small absolute tolerance and treats NaN as equal to NaN.
 * Implicit conversions connect it with VbPosition and VbRotation. AccumulateMixedValue gathers
 * values, marking disagreeing components NaN, and ApplyMixedValue writes back only the components
 * that are not NaN.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public struct VbVector3d
{
    public double x;
    public double y;
    public double z;
    
    /// <summary>
    /// These properties build a new vector on every read, unlike the readonly fields of VbVector3.
    /// </summary>
    public static VbVector3d Zero => new VbVector3d(0.0, 0.0, 0.0);
    public static VbVector3d One => new VbVector3d(1.0, 1.0, 1.0);
    public static VbVector3d Right => new VbVector3d(1.0, 0.0, 0.0);
    public static VbVector3d Left => new VbVector3d(-1.0, 0.0, 0.0);
    public static VbVector3d Up => new VbVector3d(0.0, 1.0, 0.0);
    public static VbVector3d Down => new VbVector3d(0.0, -1.0, 0.0);
    public static VbVector3d Forward => new VbVector3d(0.0, 0.0, 1.0);
    public static VbVector3d Back => new VbVector3d(0.0, 0.0, -1.0);
    public static VbVector3d NaN => new VbVector3d(double.NaN, double.NaN, double.NaN);

    public VbVector3d(double x, double y, double z)
    {
        this.x = x;
        this.y = y;
        this.z = z;
    }

    public double this[int axis]
    {
        readonly get
        {
            return axis switch
                   {
                       0 => x,
                       1 => y,
                       2 => z,
                       _ => throw new IndexOutOfRangeException()
                   };
        }
        set
        {
            switch (axis)
            {
                case 0:
                    x = value;
                    break;
                case 1:
                    y = value;
                    break;
                case 2:
                    z = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }
    
    public override readonly string ToString()
    {
        return $"(X={x}, Y={y}, Z={z})";
    }
    
    public override readonly bool Equals(object o)
    {
        if (o is VbVector3d value)
        {
            return Equals(value);
        }
        return false;
    }
    
    public readonly bool Equals(VbVector3d value)
    {
        // Treat NaN == NaN as true because this is commonly the equality
        // all code should really be checking whether the value is NaN and applying NaN-specific logic.
        return (AreEqualOrNaN(x, value.x) && AreEqualOrNaN(y, value.y) && AreEqualOrNaN(z, value.z));
    }
    
    private static bool AreEqualOrNaN(double a, double b)
    {
        // If a is NaN, b must also be NaN. Otherwise the values must differ by at most 1e-11; a
        // NaN b fails that test. So 1.0 and 1.0 + 5e-12 are equal.
        return double.IsNaN(a) ? double.IsNaN(b) : Math.Abs(b - a) <= 1e-11;
    }
    
    public override readonly int GetHashCode()
    {
        // Mixes the three component hashes with shifts so that swapped components usually hash
        // differently.
        return (x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2));
    }
    
    public static bool operator !=(VbVector3d lhs, VbVector3d rhs)
    {
        return !lhs.Equals(rhs);
    }
    
    public static bool operator ==(VbVector3d lhs, VbVector3d rhs)
    {
        return lhs.Equals(rhs);
    }
    
    public static implicit operator VbPosition(VbVector3d value)
    {
        // VbPosition's constructor takes longitude first, so x becomes Longitude and y becomes
        // Latitude. (10,20,5) gives Latitude 20 and Longitude 10. The reverse conversion restores
        // x and y, so a round trip keeps all three values.
        return new VbPosition(value.x, value.y, value.z);
    }
    
    public static implicit operator VbVector3d(VbPosition value)
    {
        return new VbVector3d(value.Longitude, value.Latitude, value.Altitude);
    }
    
    public static implicit operator VbRotation(VbVector3d value)
    {
        // x maps to Heading, y to Pitch and z to Roll, in both directions.
        return new VbRotation(value.x, value.y, value.z);
    }
    
    public static implicit operator VbVector3d(VbRotation value)
    {
        return new VbVector3d(value.Heading, value.Pitch, value.Roll);
    }
    
    public static VbVector3d operator +(VbVector3d lhs, VbVector3d rhs)
    {
        return new VbVector3d(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
    }
    
    public static VbVector3d operator -(VbVector3d lhs, VbVector3d rhs)
    {
        return new VbVector3d(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
    }

    public static bool IsAllNaN(VbVector3d value)
    {
        // Requires all three components to be NaN; a partly mixed vector returns false.
        return double.IsNaN(value.x) && double.IsNaN(value.y) && double.IsNaN(value.z);
    }
    
    // Each vector component has to be treated separately when mixed
    public void AccumulateMixedValue(VbVector3d value, bool first)
    {
        if (first)
        {
            this = value;
            return;
        }

        // Uses exact inequality, not the tolerant Equals, so values 1e-12 apart still become NaN.
        if (x != value.x)
        {
            x = double.NaN;
        }

        if (y != value.y)
        {
            y = double.NaN;
        }

        if (z != value.z)
        {
            z = double.NaN;
        }
    }
    
    // Sometimes undifferentiated dimensions need to be told to keep their existing values
    public void ApplyMixedValue(VbVector3d mixed)
    {
        // A NaN component keeps this vector's value. With this (1,2,3) and mixed (NaN,7,NaN), the
        // result is (1,7,3).
        if (!double.IsNaN(mixed.x))
        {
            x = mixed.x;
        }

        if (!double.IsNaN(mixed.y))
        {
            y = mixed.y;
        }

        if (!double.IsNaN(mixed.z))
        {
            z = mixed.z;
        }
    }
}
