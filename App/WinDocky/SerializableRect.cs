/*
 * A plain four-float rectangle that converts to and from UnityEngine.Rect. Its equality operators,
 * Equals overloads and GetHashCode all compare the same four fields, so equal values hash alike.
 */
using UnityEngine;

namespace WinDocky
{
    public struct SerializableRect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public SerializableRect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public SerializableRect(Rect rect)
        {
            x = rect.x;
            y = rect.y;
            width = rect.width;
            height = rect.height;
        }

        public readonly Rect ToRect()
        {
            return new Rect(x, y, width, height);
        }

        public readonly override string ToString()
        {
            return $"({x}, {y}, {width}, {height})";
        }

        public readonly override bool Equals(object obj)
        {
            return obj is SerializableRect rect && Equals(rect);
        }

        public readonly bool Equals(SerializableRect rect)
        {
            // Each field is compared exactly, with no tolerance. Any NaN field makes a rect
            // unequal even to itself.
            return x == rect.x && y == rect.y && width == rect.width && height == rect.height;
        }

        public static bool operator == (SerializableRect a, SerializableRect b)
        {
            return a.Equals(b);
        }

        public static bool operator != (SerializableRect a, SerializableRect b)
        {
            return !a.Equals(b);
        }

        public readonly override int GetHashCode()
        {
            return System.HashCode.Combine(x, y, width, height);
        }
    }
}
