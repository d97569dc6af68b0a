/*
 * Appends surface materials to the geometry storage's material list and returns each new index as
 * a handle, so ids follow the order of Add calls.
 */
namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// Adds surface materials.
    /// </summary>
    public class SurfaceMaterialBuilder
    {
        private readonly SurfaceMaterialStorage _storage;

        public SurfaceMaterialBuilder(GeometryStorage storage)
        {
            _storage = storage.SurfaceMaterialStorage;
        }

        public SurfaceMaterialHandle Add(SurfaceMaterial material)
        {
            _storage.Materials.Add(material);
            return new SurfaceMaterialHandle((uint)(_storage.Materials.Count - 1));
        }
    }
}
