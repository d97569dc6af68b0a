// Stand-in for Unity.Mathematics.math: the maths functions the parts call (real maths).
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Covers only a few overloads of Unity's math, built on System.Math with the same formulas
    /// except where noted.
    /// </summary>
    public static class math
    {
        /// <summary>
        /// Math.Abs throws OverflowException for int.MinValue, while Unity's math.abs returns
        /// int.MinValue unchanged.
        /// </summary>
        public static int abs(int x) => Math.Abs(x);
        public static float abs(float x) => Math.Abs(x);
        public static double abs(double x) => Math.Abs(x);

        public static int min(int a, int b) => Math.Min(a, b);
        /// <summary>
        /// Math.Min and Math.Max give NaN when either float or double is NaN, while Unity's
        /// math.min and math.max return the other argument when one of them is NaN.
        /// </summary>
        public static float min(float a, float b) => Math.Min(a, b);
        public static double min(double a, double b) => Math.Min(a, b);
        public static int max(int a, int b) => Math.Max(a, b);
        public static float max(float a, float b) => Math.Max(a, b);
        public static double max(double a, double b) => Math.Max(a, b);

        public static float sqrt(float x) => MathF.Sqrt(x);
        public static double sqrt(double x) => Math.Sqrt(x);

        public static float dot(float2 a, float2 b) => a.x * b.x + a.y * b.y;
        public static float dot(float3 a, float3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static double dot(double3 a, double3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
        public static float dot(float4 a, float4 b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;

        public static float3 cross(float3 a, float3 b) => new float3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
        public static double3 cross(double3 a, double3 b) => new double3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);

        public static float lengthsq(float2 v) => dot(v, v);
        public static float lengthsq(float3 v) => dot(v, v);
        public static float length(float3 v) => MathF.Sqrt(dot(v, v));
        public static double length(double3 v) => Math.Sqrt(dot(v, v));
        public static float distancesq(float2 a, float2 b) => lengthsq(b - a);

        public static float3 normalize(float3 v) => v / length(v);
        public static double3 normalize(double3 v) => v / length(v);
        public static quaternion normalize(quaternion q) => new quaternion(q.value * (1f / MathF.Sqrt(dot(q.value, q.value))));

        public static float lerp(float a, float b, float t) => a + t * (b - a);
        public static float3 lerp(float3 a, float3 b, float t) => a + t * (b - a);

        public static float2 mad(float2 a, float2 b, float2 c) => a * b + c;

        public static quaternion mul(quaternion a, quaternion b)
        {
            float4 p = a.value, q = b.value;
            return new quaternion(
                p.w * q.x + p.x * q.w + p.y * q.z - p.z * q.y,
                p.w * q.y - p.x * q.z + p.y * q.w + p.z * q.x,
                p.w * q.z + p.x * q.y - p.y * q.x + p.z * q.w,
                p.w * q.w - p.x * q.x - p.y * q.y - p.z * q.z);
        }

        public static float3 rotate(quaternion q, float3 v)
        {
            float3 u = q.value.xyz;
            float3 t = 2f * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static double3 rotate(quaternion q, double3 v)
        {
            double3 u = new double3(q.value.x, q.value.y, q.value.z);
            double3 t = 2d * cross(u, v);
            return v + q.value.w * t + cross(u, t);
        }

        public static quaternion conjugate(quaternion q) => new quaternion(-q.value.x, -q.value.y, -q.value.z, q.value.w);

        public static quaternion inverse(quaternion q)
        {
            float n = dot(q.value, q.value);
            return new quaternion(conjugate(q).value * (1f / n));
        }

        public static float4 mul(float4x4 m, float4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static double4 mul(double4x4 m, double4 v) => m.c0 * v.x + m.c1 * v.y + m.c2 * v.z + m.c3 * v.w;
        public static double4x4 mul(double4x4 a, double4x4 b) => new double4x4(mul(a, b.c0), mul(a, b.c1), mul(a, b.c2), mul(a, b.c3));

        /// <summary>The point (p, 1) times the matrix, without the perspective divide.</summary>
        public static float3 transform(float4x4 m, float3 p) => mul(m, new float4(p, 1f)).xyz;
        public static double3 transform(double4x4 m, double3 p) => mul(m, new double4(p, 1d)).xyz;

        public static double4x4 inverse(double4x4 m)
        {
            var r = Invert(new[]
            {
                m.c0.x, m.c0.y, m.c0.z, m.c0.w, m.c1.x, m.c1.y, m.c1.z, m.c1.w,
                m.c2.x, m.c2.y, m.c2.z, m.c2.w, m.c3.x, m.c3.y, m.c3.z, m.c3.w,
            });
            double4 C(int i) => new double4(r[i], r[i + 1], r[i + 2], r[i + 3]);
            return new double4x4(C(0), C(4), C(8), C(12));
        }

        // Gauss-Jordan elimination with partial pivoting on a 4x4 matrix stored column by column
        // (the inverse of the transpose is the transpose of the inverse, so the layout does not
        // matter). A singular matrix gives NaNs, as a division by a zero determinant would.
        static double[] Invert(double[] m)
        {
            var a = new double[4, 8];
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++) a[i, j] = m[i * 4 + j];
                a[i, 4 + i] = 1;
            }
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int i = col + 1; i < 4; i++) if (Math.Abs(a[i, col]) > Math.Abs(a[pivot, col])) pivot = i;
                if (pivot != col) for (int j = 0; j < 8; j++) (a[col, j], a[pivot, j]) = (a[pivot, j], a[col, j]);
                double d = a[col, col];
                if (d == 0) { var nan = new double[16]; Array.Fill(nan, double.NaN); return nan; }
                for (int j = 0; j < 8; j++) a[col, j] /= d;
                for (int i = 0; i < 4; i++)
                {
                    if (i == col) continue;
                    double f = a[i, col];
                    if (f != 0) for (int j = 0; j < 8; j++) a[i, j] -= f * a[col, j];
                }
            }
            var r = new double[16];
            for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) r[i * 4 + j] = a[i, 4 + j];
            return r;
        }
    }
}
