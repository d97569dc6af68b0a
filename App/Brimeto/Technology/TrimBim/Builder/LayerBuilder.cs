/*
 * Appends layer names to the storage's Layers list and returns their positions as handles.
 */
using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds layer names.
    /// </summary>
    public class LayerBuilder
    {
        private readonly List<string> _layers;

        public LayerBuilder(GeometryStorage storage)
        {
            _layers = storage.Layers;
        }

        public LayerHandle Add(string layer)
        {
            // Equal names are not merged; each call adds an entry with a new id.
            _layers.Add(layer);
            return new LayerHandle((uint)(_layers.Count - 1));
        }
    }
}
