// Stand-in for the Unity engine: textures and sprites (they keep their pixels and sizes; nothing is drawn).
using System;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum SpriteMeshType { FullRect, Tight }

    public class Texture : Object
    {
        internal Texture() { HeadlessPlayer.AddAsset(this); }
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize => new Vector2(width > 0 ? 1f / width : 0, height > 0 ? 1f / height : 0);
        /// <summary>
        /// This always returns zero, since there is no graphics device; Unity returns the native
        /// texture handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        internal Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height); format = textureFormat; }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        void Init(int w, int h) { base.width = w; base.height = h; m_Pixels = new Color32[Math.Max(0, w * h)]; }
        public TextureFormat format { get; private set; }
        public bool isReadable => true;
        public int mipmapCount => 1;
        /// <summary>
        /// Each access makes and registers a new 4 x 4 texture, whereas Unity gives one shared
        /// built-in texture.
        /// </summary>
        public static Texture2D whiteTexture => Filled(Color.white);
        public static Texture2D blackTexture => Filled(Color.black);
        public static Texture2D grayTexture => Filled(Color.gray);
        static Texture2D Filled(Color c) { var t = new Texture2D(4, 4); var p = new Color32[16]; for (int i = 0; i < 16; i++) p[i] = c; t.SetPixels32(p); return t; }

        /// <summary>Stand-in: nothing is rendered headless, so there are no pixels to read and the texture keeps its own.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        /// <summary>
        /// Coordinates out of range are clamped whatever wrapMode is; Unity repeats them when the
        /// wrap mode is Repeat.
        /// </summary>
        public Color GetPixel(int x, int y) => m_Pixels[Math.Clamp(y, 0, height - 1) * width + Math.Clamp(x, 0, width - 1)];
        /// <summary>
        /// This takes the nearest pixel with no filtering; Unity blends the four around the point.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => GetPixel((int)(u * width), (int)(v * height));
        public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) m_Pixels[y * width + x] = c; }
        public Color[] GetPixels() { var r = new Color[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public void SetPixels(Color[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; }
        public void SetPixels32(Color32[] colors) { for (int i = 0; i < Math.Min(colors.Length, m_Pixels.Length); i++) m_Pixels[i] = colors[i]; }
        public void SetPixels(int x, int y, int w, int h, Color[] colors) { for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]); }
        public void Apply() { }
        /// <summary>
        /// This does nothing, so makeNoLongerReadable is ignored and isReadable stays true.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
        public bool Reinitialize(int w, int h) { Init(w, h); return true; }
        public bool Reinitialize(int w, int h, TextureFormat f, bool hasMipMap) { Init(w, h); format = f; return true; }
        public bool Resize(int w, int h) => Reinitialize(w, h);
        Unity.Collections.NativeArray<byte> m_Raw;
        /// <summary>Stand-in: raw texel memory of its own (one buffer per texture, kept apart from the pixels).</summary>
        public Unity.Collections.NativeArray<T> GetRawTextureData<T>() where T : struct { if (!m_Raw.IsCreated) m_Raw = new Unity.Collections.NativeArray<byte>(width * height * BytesPerTexel(format), Unity.Collections.Allocator.Persistent); return m_Raw.Reinterpret<T>(); }
        static int BytesPerTexel(TextureFormat f) => f switch { TextureFormat.Alpha8 or TextureFormat.R8 => 1, TextureFormat.R16 or TextureFormat.RHalf or TextureFormat.RG16 or TextureFormat.ARGB4444 or TextureFormat.RGBA4444 or TextureFormat.RGB565 => 2, TextureFormat.RGB24 => 3, TextureFormat.RGHalf => 4, TextureFormat.RGFloat or TextureFormat.RGBAHalf => 8, TextureFormat.RGBAFloat => 16, _ => 4 };
        /// <summary>
        /// This always gives 4 bytes per pixel in r, g, b, a order, whatever the format is; Unity
        /// gives the texels in the texture's own format.
        /// </summary>
        public byte[] GetRawTextureData() { var b = new byte[m_Pixels.Length * 4]; for (int i = 0; i < m_Pixels.Length; i++) { b[i * 4] = m_Pixels[i].r; b[i * 4 + 1] = m_Pixels[i].g; b[i * 4 + 2] = m_Pixels[i].b; b[i * 4 + 3] = m_Pixels[i].a; } return b; }
        public void LoadRawTextureData(byte[] data) { for (int i = 0; i < Math.Min(m_Pixels.Length, data.Length / 4); i++) m_Pixels[i] = new Color32(data[i * 4], data[i * 4 + 1], data[i * 4 + 2], data[i * 4 + 3]); }
        /// <summary>Stand-in: keeps the encoded bytes; the size is read from a PNG or JPEG header where there is one.</summary>
        internal bool LoadEncoded(byte[] data)
        {
            Encoded = data;
            if (data == null || data.Length < 24) return false;
            if (data[0] == 0x89 && data[1] == 0x50) { Init(BE(data, 16), BE(data, 20)); return true; }
            if (data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 9 < data.Length;)
                {
                    if (data[i] != 0xFF) { i++; continue; }
                    byte m = data[i + 1];
                    if (m >= 0xC0 && m <= 0xC3) { Init((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]); return true; }
                    i += 2 + ((data[i + 2] << 8) | data[i + 3]);
                }
            }
            return false;
        }
        static int BE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];
        internal byte[] Encoded;
    }

    public sealed class Sprite : Object
    {
        internal Sprite() { HeadlessPlayer.AddAsset(this); }
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect => rect;
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }
        /// <summary>
        /// This is centred on zero whatever the pivot is; Unity offsets the bounds by the pivot.
        /// </summary>
        public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / pixelsPerUnit, rect.height / pixelsPerUnit, 0));
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        /// <summary>
        /// The pivot is kept as given, relative to the rect, while Unity's Sprite.pivot reads back
        /// in pixels.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude = 0, SpriteMeshType meshType = SpriteMeshType.Tight, Vector4 border = default)
            => new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit, border = border };
    }
}
