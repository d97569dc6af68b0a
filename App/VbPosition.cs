/*
 * A geographic position in doubles. The constructor takes longitude first, but the fields and the
 * indexer put latitude first. Validity checks latitude and longitude ranges and a finite altitude.
 * Equality is exact, with a separate tolerance comparison.
 */
using System;
using Newtonsoft.Json;

[Serializable]
public struct VbPosition
{
    public double Latitude;

    public double Longitude;

    public double Altitude;

    [JsonIgnore] public readonly bool IsNaN => double.IsNaN(Latitude) || double.IsNaN(Longitude) || double.IsNaN(Altitude);
    /// <summary>
    /// Latitude must lie in [-90,90] and longitude in [-180,180]. NaN fails every comparison, so a
    /// NaN position is never valid.
    /// </summary>
    [JsonIgnore] public readonly bool IsValid => Latitude >= -90.0 && Latitude <= 90.0 && Longitude >= -180.0 && Longitude <= 180.0 && double.IsFinite(Altitude);
    [JsonIgnore] public readonly bool HasAnyNaN => double.IsNaN(Latitude) || double.IsNaN(Longitude) || double.IsNaN(Altitude);

    public static readonly VbPosition NaN = new VbPosition(double.NaN, double.NaN, double.NaN);

    /// <summary>
    /// Index 0 is Latitude, 1 Longitude and 2 Altitude. Any other index throws.
    /// </summary>
    public double this[int i]
    {
        readonly get
        {
            return i switch
            {
                0 => Latitude,
                1 => Longitude,
                2 => Altitude,
                _ => throw new IndexOutOfRangeException(),
            };
        }
        set
        {
            switch (i)
            {
                case 0:
                    Latitude = value;
                    break;
                case 1:
                    Longitude = value;
                    break;
                case 2:
                    Altitude = value;
                    break;
                default:
                    throw new IndexOutOfRangeException();
            }
        }
    }

    /// <summary>
    /// Argument order is longitude, then latitude, so new VbPosition(10, 20, 0) gives Latitude 20
    /// and Longitude 10.
    /// </summary>
    public VbPosition(double longitude, double latitude, double altitude)
    {
        Latitude = latitude;
        Longitude = longitude;
        Altitude = altitude;
    }

    public override readonly string ToString()
    {
        return $"(Lat={Latitude}, Long={Longitude}, Alt={Altitude})";
    }

    public override readonly bool Equals(object obj)
    {
        if (obj is VbPosition value)
        {
            return Equals(value);
        }
        return false;
    }

    public readonly bool Equals(VbPosition value)
    {
        // NaN never equals itself, so VbPosition.NaN == VbPosition.NaN is false.
        return Latitude == value.Latitude && Longitude == value.Longitude && Altitude == value.Altitude;
    }

    public override readonly int GetHashCode()
    {
        return HashCode.Combine(Latitude, Longitude, Altitude);
    }

    public static bool operator ==(VbPosition a, VbPosition b)
    {
        return a.Equals(b);
    }

    public static bool operator !=(VbPosition a, VbPosition b)
    {
        return !a.Equals(b);
    }
    
    /// <summary>
    /// Each difference must be strictly below epsilon. Any NaN makes the result false.
    /// </summary>
    public readonly bool ApproximatelyEquals(VbPosition other, double epsilon = 1e-10)
    {
        return Math.Abs(Latitude - other.Latitude) < epsilon && 
               Math.Abs(Longitude - other.Longitude) < epsilon &&
               Math.Abs(Altitude - other.Altitude) < epsilon;
    }
}
