/*
 * Derives a stable colour for each task from its unique id and caches it on the task.
 */
using UnityEngine;

namespace VALVIDEX.Controller
{
    public static class Unity
    {
        public static Color GetColour(int seed)
        {
            // Unchecked multiplications scramble the seed, and dividing by uint.MaxValue maps it
            // to a hue in [0, 1].
            float h = (float) (unchecked((uint) (seed * -307312983 * -307293525 * -357293519)) / (double) uint.MaxValue);
            float s = 0.7f;
            int v = 1;
            return Color.HSVToRGB(h, s, v);
        }

        public static Color Colour(this IProgrammeTask task)
        {
            // A missing or fully transparent colour counts as unset.
            if (task.Colour == null || task.Colour.a == 0)
            {
                task.Colour = GetColour(task.UniqueId).ToVBColor32();
            }
            
            return task.Colour.ToColor();
        }
    }
}
