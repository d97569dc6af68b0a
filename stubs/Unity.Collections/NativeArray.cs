// Stand-in for Unity.Collections.NativeArray<T>: a fixed-length array of structs over a shared
// byte buffer, so copies of the struct, slices and reinterpreted views see the same memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>
    /// Allocator and options are ignored: memory is always zeroed, and Invalid or None is accepted,
    /// whereas Unity throws for those.
    /// </summary>
    public struct NativeArray<T> : IDisposable, IEnumerable<T>, IEquatable<NativeArray<T>> where T : struct
    {
        internal byte[] m_Buffer;
        internal int m_Length;

        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory)
        {
            if (length < 0) throw new ArgumentOutOfRangeException(nameof(length));
            m_Buffer = new byte[length * Unsafe.SizeOf<T>()];
            m_Length = length;
        }

        public NativeArray(T[] array, Allocator allocator) : this(array.Length, allocator)
        {
            array.AsSpan().CopyTo(AsSpan());
        }

        internal NativeArray(byte[] buffer, int length)
        {
            m_Buffer = buffer;
            m_Length = length;
        }

        public int Length => m_Length;
        public bool IsCreated => m_Buffer != null;

        internal Span<T> AsSpan()
        {
            if (m_Buffer == null) throw new ObjectDisposedException(nameof(NativeArray<T>), "The NativeArray has been deallocated or was never created.");
            return MemoryMarshal.Cast<byte, T>(m_Buffer.AsSpan()).Slice(0, m_Length);
        }

        public T this[int index]
        {
            get => AsSpan()[index];
            set => AsSpan()[index] = value;
        }

        /// <summary>The same memory seen as elements of another type.</summary>
        public NativeArray<U> Reinterpret<U>() where U : struct
        {
            int bytes = m_Length * Unsafe.SizeOf<T>();
            int size = Unsafe.SizeOf<U>();
            if (bytes % size != 0) throw new InvalidOperationException($"Type {typeof(T)} can't be reinterpreted as {typeof(U)}: the byte length is not a multiple of its size.");
            return new NativeArray<U>(m_Buffer, bytes / size);
        }

        public NativeSlice<T> Slice(int start, int length) => new NativeSlice<T>(this, start, length);

        public T[] ToArray() => AsSpan().ToArray();

        /// <summary>
        /// A shorter array fills only the front; Unity throws when lengths differ.
        /// </summary>
        public void CopyFrom(T[] array) => array.AsSpan().CopyTo(AsSpan());

        /// <summary>
        /// Other copies keep the buffer, unlike Unity, where disposing frees memory for all.
        /// </summary>
        public void Dispose()
        {
            m_Buffer = null;
            m_Length = 0;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public bool Equals(NativeArray<T> other) => m_Buffer == other.m_Buffer && m_Length == other.m_Length;
        public override bool Equals(object obj) => obj is NativeArray<T> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(m_Buffer, m_Length);
    }
}
