/*
 * Wrappers that forward to SetEnabled and SetTemporaryEnabled only when the shape object is
 * neither null nor destroyed, so callers can pass stale references.
 */
#nullable enable
using System.Runtime.CompilerServices;

namespace VALVIDEX
{
    public static class ShapeObjectExtensions
    {
        public static void SetEnabledSafe(this IShapeObject? shapeObject, bool enabled)
        {
            if (!shapeObject.IsNullOrDestroyed())
                shapeObject.SetEnabled(enabled);
        }

        public static void SetTemporaryEnabledSafe(this IShapeObject? shapeObject, bool enabled)
        {
            if (!shapeObject.IsNullOrDestroyed())
                shapeObject.SetTemporaryEnabled(enabled);
        }
    }
}
