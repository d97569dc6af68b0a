// Stand-in for Unity.Mathematics.half: a 16-bit float.
using System;

namespace Unity.Mathematics
{
    /// <summary>
    /// Converts only from and to float; Unity's half also converts from and to double.
    /// </summary>
    public struct half : IEquatable<half>
    {
        public ushort value;

        public half(float v) { value = BitConverter.HalfToUInt16Bits((Half)v); }

        public static explicit operator half(float v) => new half(v);
        public static implicit operator float(half h) => (float)BitConverter.UInt16BitsToHalf(h.value);

        public bool Equals(half o) => value == o.value;
        public override bool Equals(object o) => o is half v && Equals(v);
        public override int GetHashCode() => value;
        public override string ToString() => ((float)this).ToString();
    }
}
