// Stand-in for Unity.Collections.NativeSlice<T>: a window on a NativeArray's memory.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Unity.Collections
{
    /// <summary>
    /// Keeps only a start and a length over the array, with no stride, copying methods or safety
    /// checks as in Unity's NativeSlice.
    /// </summary>
    public struct NativeSlice<T> : IEnumerable<T> where T : struct
    {
        readonly NativeArray<T> m_Array;
        readonly int m_Start;
        readonly int m_Length;

        public NativeSlice(NativeArray<T> array, int start, int length)
        {
            if (start < 0 || length < 0 || start + length > array.Length)
                throw new ArgumentOutOfRangeException(nameof(start), $"Slice [{start}, {start + length}) is outside the array of length {array.Length}.");
            m_Array = array;
            m_Start = start;
            m_Length = length;
        }

        public int Length => m_Length;

        public T this[int index]
        {
            get => m_Array.AsSpan().Slice(m_Start, m_Length)[index];
            set => m_Array.AsSpan().Slice(m_Start, m_Length)[index] = value;
        }

        public IEnumerator<T> GetEnumerator()
        {
            for (int i = 0; i < m_Length; i++) yield return this[i];
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
