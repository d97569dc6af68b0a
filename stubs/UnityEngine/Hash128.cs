// Stand-in for the Unity engine: Hash128 (a 128-bit hash of strings; MD5 here, 32 hex digits).
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
    public struct Hash128 : IEquatable<Hash128>
    {
        ulong m_U64_0, m_U64_1;

        static Hash128 FromBytes(byte[] bytes)
        {
            var md5 = MD5.HashData(bytes);
            return new Hash128 { m_U64_0 = BitConverter.ToUInt64(md5, 0), m_U64_1 = BitConverter.ToUInt64(md5, 8) };
        }

        public static Hash128 Compute(string data) => FromBytes(Encoding.UTF8.GetBytes(data ?? string.Empty));

        /// <summary>Folds more data into this hash.</summary>
        public void Append(string data)
        {
            // Each Append hashes the current 16 bytes followed by the UTF-8 text again with MD5,
            // so its values differ from those Unity gives.
            var bytes = new byte[16 + Encoding.UTF8.GetByteCount(data ?? string.Empty)];
            BitConverter.TryWriteBytes(bytes.AsSpan(0, 8), m_U64_0);
            BitConverter.TryWriteBytes(bytes.AsSpan(8, 8), m_U64_1);
            Encoding.UTF8.GetBytes(data ?? string.Empty, 0, (data ?? string.Empty).Length, bytes, 16);
            this = FromBytes(bytes);
        }

        public void Append(int data) => Append(data.ToString(System.Globalization.CultureInfo.InvariantCulture));

        public bool Equals(Hash128 other) => m_U64_0 == other.m_U64_0 && m_U64_1 == other.m_U64_1;
        public override bool Equals(object obj) => obj is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(m_U64_0, m_U64_1);
        public override string ToString() => m_U64_0.ToString("x16") + m_U64_1.ToString("x16");
    }
}
