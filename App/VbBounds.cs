/*
 * An axis-aligned box that stores center, size, min and max together. Every setter goes through
 * SetMinMax or SetCenterSize, which recompute all four, so they stay consistent. Equality and the
 * hash use only center and size.
 */
using System;
using System.Linq;

[Serializable]
public struct VbBounds
{

    /// <summary>
    /// These four fields are redundant. Writing one without the others would leave the box
    /// inconsistent.
    /// </summary>
    VbVector3 _center;
    VbVector3 _size;
    VbVector3 _min;
    VbVector3 _max;

    public VbVector3 Center
    {
        get { return _center; }
        // Moving the center keeps the size and shifts min and max.
        set { SetCenterSize(value, _size); }
    }

    public VbVector3 Size
    {
        get { return _size; }
        set { SetCenterSize(_center, value); }
    }

    public VbVector3 Min
    {
        get { return _min; }
        set { SetMinMax(value, _max); }
    }

    public VbVector3 Max
    {
        get { return _max; }
        set { SetMinMax(_min, value); }
    }

    public VbBounds(VbVector3 center, VbVector3 size)
    {
        _center = center;
        _size = size;
        // Center (0,0,0) with size (2,4,6) gives min (-1,-2,-3) and max (1,2,3).
        var half = size * 0.5f;
        _min = center - half;
        _max = center + half;
    }

    public void SetMinMax(VbVector3 min, VbVector3 max)
    {
        _min = min;
        _max = max;
        _size = max - min;
        // Size already reads the _size assigned just above.
        _center = min + (Size * 0.5f);
    }

    public void SetCenterSize(VbVector3 center, VbVector3 size)
    {
        _center = center;
        _size = size;
        var half = size * 0.5f;
        _min = center - half;
        _max = center + half;
    }

    /// <summary>
    /// Default bounds sit at the origin, so encapsulating (5,5,5) gives min (0,0,0), not a box
    /// around the point alone.
    /// </summary>
    public void Encapsulate(VbVector3 point)
    {
        SetMinMax(VbVector3.Min(Min, point), VbVector3.Max(Max, point));
    }

    public override string ToString()
    {
        return $"{nameof(VbBounds)}({nameof(Center)}={Center}, {nameof(Size)}={Size})";
    }
    
    public override bool Equals(object obj)
    {
        if (obj is VbBounds other)
        {
            return Equals(other);
        }
        return false;
    }

    public bool Equals(VbBounds value)
    {
        // Comparison is exact, float by float.
        return Center == value.Center && Size == value.Size;
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(Center, Size);
    }
    
    public static bool operator ==(VbBounds a, VbBounds b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(VbBounds a, VbBounds b)
    {
        return !a.Equals(b);
    }
}
