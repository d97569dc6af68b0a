// Stand-in for GLTFast.Export.IGltfWritable: the glTF being written, as the material exporters use
// it (a texture added gives its index in the file).
using UnityEngine;

namespace GLTFast.Export
{
    public interface IGltfWritable
    {
        int AddTexture(Texture texture, ImageFormat format);
    }

    public enum ImageFormat
    {
        Unknown,
        Jpg,
        Png,
    }
}
