/*
 * Keeps map conversions in its own list, in the order they are added; Add returns no handle.
 */
using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds map conversions.
    /// </summary>
    public class MapConversionBuilder
    {
        public List<MapConversion> MapConversions { get; } = new List<MapConversion>();

        public void Add(MapConversion mapConversion)
        {
            MapConversions.Add(mapConversion);
        }
    }
}
