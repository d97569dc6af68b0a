using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A faceted b-rep with one texture coordinate per vertex (uv i belongs to vertex i).
    /// </summary>
    public class FacetedBRepWithTexture
    {
        public FacetedBRepWithTexture(FacetedBRep facetedBRep, Vector2[] textureCoordinates)
        {
            FacetedBRep = facetedBRep;
            TextureCoordinates = textureCoordinates;
        }

        public FacetedBRep FacetedBRep { get; }

        public Vector2[] TextureCoordinates { get; }
    }
}
