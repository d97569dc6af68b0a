using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// A faceted b-rep with one normal per vertex (normal i belongs to vertex i).
    /// </summary>
    public class FacetedBRepWithNormals
    {
        public FacetedBRepWithNormals(FacetedBRep facetedBRep, UnitVector3[] normals)
        {
            FacetedBRep = facetedBRep;
            Normals = normals;
        }

        public FacetedBRep FacetedBRep { get; }

        public UnitVector3[] Normals { get; }
    }
}
