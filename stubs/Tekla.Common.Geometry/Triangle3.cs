// Stand-in for Tekla.Common.Geometry.Triangle3: a triangle given by its three corners.
namespace Tekla.Common.Geometry
{
    public struct Triangle3
    {
        public Triangle3(Vector3 v0, Vector3 v1, Vector3 v2)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
        }

        public Vector3 V0 { get; }

        public Vector3 V1 { get; }

        public Vector3 V2 { get; }
    }
}
