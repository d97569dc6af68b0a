// Stand-in for the Unity engine: ImageConversion; the texture keeps the encoded bytes and takes the
// PNG/JPEG size from their header (nothing is decoded).
namespace UnityEngine
{
    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadEncoded(data);
    }
}
