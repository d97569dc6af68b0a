using System.Collections.Generic;

namespace Brimeto.Technology.TrimBim.Builder
{
    /// <summary>
    /// The materials of a model and the encoded texture images they refer to by index.
    /// </summary>
    public class SurfaceMaterialStorage
    {
        public List<SurfaceMaterial> Materials { get; } = new List<SurfaceMaterial>();

        public List<byte[]> Textures { get; } = new List<byte[]>();
    }
}
