// Stand-in for Unity.Mathematics.int3: a three-component int vector.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Has no operators here, unlike Unity's int3.
    /// </summary>
    public struct int3 : IEquatable<int3>
    {
        public int x, y, z;

        public int3(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public bool Equals(int3 o) => x == o.x && y == o.y && z == o.z;
        public override bool Equals(object o) => o is int3 v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(x, y, z);
        public override string ToString() => $"int3({x}, {y}, {z})";
    }
}
