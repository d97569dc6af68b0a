/*
 * Each Add appends a local placement, then an instance that refers to that placement by index and
 * carries the ids of the given entity, definition, material and layer handles.
 */
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Places geometry definitions for entities; each instance gets its own local placement.
    /// </summary>
    public class GeometryInstanceBuilder
    {
        private readonly GeometryStorage _storage;

        public GeometryInstanceBuilder(GeometryStorage storage)
        {
            _storage = storage;
        }

        public void Add(EntityHandle entity, AffineTransform3 localPlacement, GeometryDefinitionHandle definition, SurfaceMaterialHandle material, LayerHandle layer)
        {
            // The placement is appended first so that Count - 1 is its index; equal placements are
            // never shared between instances.
            _storage.LocalPlacements.Add(localPlacement);
            _storage.Instances.Add(new GeometryInstance(entity.Id, definition.Id, (uint)(_storage.LocalPlacements.Count - 1), material.Id, layer.Id));
        }
    }
}
