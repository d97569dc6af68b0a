/*
 * Heading, pitch and roll as doubles. An indexer maps 0 to 2 onto them, and there are exact and
 * tolerance-based equality checks. Default and NaN are the preset values.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public struct VbRotation
{
    public double Heading;

    public double Pitch;

    public double Roll;

    [JsonIgnore] public readonly bool IsNaN => double.IsNaN(Heading) || double.IsNaN(Pitch) || double.IsNaN(Roll);
    /// <summary>
    /// Each angle must lie in [-360,360]. NaN fails every comparison, so a NaN rotation is invalid.
    /// </summary>
    [JsonIgnore] public readonly bool IsValid => Heading >= -360.0 && Heading <= 360 && Pitch >= -360.0 && Pitch <= 360 && Roll >= -360.0 && Roll <= 360;

    /// <summary>
    /// Default has pitch 90, unlike default(VbRotation), which is all zeros.
    /// </summary>
    public static readonly VbRotation Default = new VbRotation(0, 90, 0);
    public static readonly VbRotation NaN = new VbRotation(double.NaN, double.NaN, double.NaN);

    /// <summary>
    /// Index 0 is Heading, 1 Pitch and 2 Roll. Any other index throws.
    /// </summary>
    public double this[int i]
    {
        get
        {
            return i switch
            {
                0 => Heading,
                1 => Pitch,
                2 => Roll,
                _ => throw new IndexOutOfRangeException(),
            };
        }
        set
        {
            switch (i)
            {
                case 0:
                    Heading = value;
                    break;
                case 1:
                    Pitch = value;
                    break;
                case 2:
                    Roll = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    public VbRotation(double heading, double pitch, double roll)
    {
        Heading = heading;
        Pitch = pitch;
        Roll = roll;
    }

    public override readonly string ToString()
    {
        return $"({nameof(Heading)}={Heading}, {nameof(Pitch)}={Pitch}, {nameof(Roll)}={Roll})";
    }

    public override bool Equals(object obj)
    {
        if (obj is VbRotation value)
        {
            return Equals(value);
        }
        return false;
    }

    public readonly bool Equals(VbRotation value)
    {
        // Exact comparison, so VbRotation.NaN never equals itself.
        return Heading == value.Heading && Pitch == value.Pitch && Roll == value.Roll;
    }
    
    public override readonly int GetHashCode()
    {
        return HashCode.Combine(Heading, Pitch, Roll);
    }
    
    public static bool operator ==(VbRotation a, VbRotation b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(VbRotation a, VbRotation b)
    {
        return !a.Equals(b);
    }
    
    /// <summary>
    /// Each angle difference must be strictly below epsilon. A difference of 360 degrees is not
    /// treated as equal.
    /// </summary>
    public readonly bool ApproximatelyEquals(VbRotation other, double epsilon = 1e-10)
    {
        return Math.Abs(Heading - other.Heading) < epsilon && 
               Math.Abs(Pitch - other.Pitch) < epsilon &&
               Math.Abs(Roll - other.Roll) < epsilon;
    }
}
