using System.Collections.Generic;
using Brimeto.Technology.TrimBim.Builder;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// The materials of a model and the encoded images (e.g. PNG) their TextureId points at.
    /// </summary>
    public class SurfaceMaterials
    {
        private readonly SurfaceMaterialStorage _storage;

        public SurfaceMaterials(SurfaceMaterialStorage storage)
        {
            _storage = storage;
        }

        public IReadOnlyList<SurfaceMaterial> Materials => _storage.Materials;

        public IReadOnlyList<byte[]> RawTextures => _storage.Textures;
    }
}
