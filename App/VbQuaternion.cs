/*
 * A float quaternion that only stores its components. Identity is (0,0,0,1). It compares exactly,
 * component by component, with no normalization or arithmetic.
 */
using System;

[Serializable]
public struct VbQuaternion
{
    public float x;

    public float y;

    public float z;

    public float w;

    public static readonly VbQuaternion Identity = new VbQuaternion(0, 0, 0, 1f);

    public VbQuaternion(float x, float y, float z, float w)
    {
        this.x = x;
        this.y = y;
        this.z = z;
        this.w = w;
    }

    public override string ToString()
    {
        return $"({nameof(x)}={x}, {nameof(y)}={y}, {nameof(z)}={z}, {nameof(w)}={w})";
    }

    public override bool Equals(object obj)
    {
        if (obj is VbQuaternion value)
        {
            return Equals(value);
        }
        return false;
    }

    public bool Equals(VbQuaternion value)
    {
        // Exact float comparison: 0 equals -0, but NaN components never compare equal.
        return x == value.x && y == value.y && z == value.z && w == value.w;
    }
    
    public override int GetHashCode()
    {
        return HashCode.Combine(x, y, z, w);
    }
    
    public static bool operator ==(VbQuaternion a, VbQuaternion b)
    {
        return a.Equals(b);
    }
    
    public static bool operator !=(VbQuaternion a, VbQuaternion b)
    {
        return !a.Equals(b);
    }
}
