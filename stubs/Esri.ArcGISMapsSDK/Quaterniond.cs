// Stand-in for the Esri ArcGIS Maps SDK: a double-precision rotation (x, y, z, w), with Unity's
// conventions (left-handed, angles in degrees where named).
using System;
using Unity.Mathematics;

namespace Esri.ArcGISMapsSDK.Utils.Math
{
    public struct Quaterniond
    {
        public double x, y, z, w;

        public Quaterniond(double x, double y, double z, double w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaterniond Identity => new Quaterniond(0, 0, 0, 1);

        public static Quaterniond AngleAxis(double degrees, double3 axis)
        {
            var half = degrees * System.Math.PI / 360.0;
            var n = axis / System.Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
            var s = System.Math.Sin(half);
            return new Quaterniond(n.x * s, n.y * s, n.z * s, System.Math.Cos(half));
        }

        public static Quaterniond operator *(Quaterniond a, Quaterniond b) => new Quaterniond(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
            a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        public static double3 operator *(Quaterniond q, double3 v)
        {
            var u = new double3(q.x, q.y, q.z);
            var t = 2.0 * Cross(u, v);
            return v + q.w * t + Cross(u, t);
        }

        public Quaterniond Inverse()
        {
            var n = x * x + y * y + z * z + w * w;
            return new Quaterniond(-x / n, -y / n, -z / n, w / n);
        }

        public Quaterniond Normalized()
        {
            var n = System.Math.Sqrt(x * x + y * y + z * z + w * w);
            return new Quaterniond(x / n, y / n, z / n, w / n);
        }

        /// <summary>The rotation whose matrix has the given orthonormal columns.</summary>
        public static Quaterniond FromColumns(double3 c0, double3 c1, double3 c2)
        {
            double m00 = c0.x, m10 = c0.y, m20 = c0.z, m01 = c1.x, m11 = c1.y, m21 = c1.z, m02 = c2.x, m12 = c2.y, m22 = c2.z;
            var trace = m00 + m11 + m22;
            Quaterniond q;
            if (trace > 0)
            {
                var s = System.Math.Sqrt(trace + 1.0) * 2;
                q = new Quaterniond((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25 * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                var s = System.Math.Sqrt(1.0 + m00 - m11 - m22) * 2;
                q = new Quaterniond(0.25 * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                var s = System.Math.Sqrt(1.0 + m11 - m00 - m22) * 2;
                q = new Quaterniond((m01 + m10) / s, 0.25 * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                var s = System.Math.Sqrt(1.0 + m22 - m00 - m11) * 2;
                q = new Quaterniond((m02 + m20) / s, (m12 + m21) / s, 0.25 * s, (m10 - m01) / s);
            }
            return q.Normalized();
        }

        internal static double3 Cross(double3 a, double3 b) => new double3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public override string ToString() => $"Quaterniond({x}, {y}, {z}, {w})";
    }

    public static class QuaterniondExtensions
    {
        public static Quaterniond ToQuaterniond(this quaternion q) => new Quaterniond(q.value.x, q.value.y, q.value.z, q.value.w);

        public static quaternion ToQuaternion(this Quaterniond q) => new quaternion((float)q.x, (float)q.y, (float)q.z, (float)q.w);
    }
}
