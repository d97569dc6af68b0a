/*
 * A double-precision quaternion holding only its components. It has no equality overrides, so
 * comparisons use the default field-by-field struct equality.
 */
using System;

[Serializable]
public struct VbQuaterniond
{
    public double x;

    public double y;

    public double z;

    public double w;

    public static readonly VbQuaterniond Identity = new VbQuaterniond(0, 0, 0, 1d);

    public VbQuaterniond(double x, double y, double z, double w)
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
}
