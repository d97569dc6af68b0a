using System.Drawing;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A material: colour, texture (uint.MaxValue for none), sidedness, line style and PBR factors.
    /// Equal materials compare equal, so they can be shared.
    /// </summary>
    public struct SurfaceMaterial
    {
        public SurfaceMaterial(Color color, uint textureId, Sidedness sidedness, LineStyle lineStyle, float metallic, float roughness)
        {
            Color = color;
            TextureId = textureId;
            Sidedness = sidedness;
            LineStyle = lineStyle;
            Metallic = metallic;
            Roughness = roughness;
        }

        public Color Color { get; }

        public uint TextureId { get; }

        public Sidedness Sidedness { get; }

        public LineStyle LineStyle { get; }

        public float Metallic { get; }

        public float Roughness { get; }
    }
}
