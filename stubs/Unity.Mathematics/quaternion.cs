// Stand-in for Unity.Mathematics.quaternion: a float rotation quaternion held in a float4.
using System;

namespace Unity.Mathematics
{
    public struct quaternion : IEquatable<quaternion>
    {
        public float4 value;

        public quaternion(float x, float y, float z, float w) { value = new float4(x, y, z, w); }
        public quaternion(float4 value) { this.value = value; }

        public static readonly quaternion identity = new quaternion(0, 0, 0, 1);

        public static implicit operator quaternion(UnityEngine.Quaternion q) => new quaternion(q.x, q.y, q.z, q.w);
        public static implicit operator UnityEngine.Quaternion(quaternion q) => new UnityEngine.Quaternion(q.value.x, q.value.y, q.value.z, q.value.w);

        /// <summary>Rotation by z, then x, then y (angles in radians).</summary>
        public static quaternion EulerZXY(float x, float y, float z)
        {
            var qx = AxisAngle(new float3(1, 0, 0), x);
            var qy = AxisAngle(new float3(0, 1, 0), y);
            var qz = AxisAngle(new float3(0, 0, 1), z);
            return math.mul(qy, math.mul(qx, qz));
        }

        public static quaternion AxisAngle(float3 axis, float angle)
        {
            float s = MathF.Sin(angle * 0.5f), c = MathF.Cos(angle * 0.5f);
            // Normalizes the axis, which Unity's AxisAngle leaves to the caller, so a non-unit
            // axis still gives a unit rotation here, and a zero axis gives NaNs.
            var n = math.normalize(axis);
            return new quaternion(n.x * s, n.y * s, n.z * s, c);
        }

        public bool Equals(quaternion o) => value.Equals(o.value);
        public override bool Equals(object o) => o is quaternion v && Equals(v);
        public override int GetHashCode() => value.GetHashCode();
        public override string ToString() => $"quaternion({value.x}f, {value.y}f, {value.z}f, {value.w}f)";
    }
}
