using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An indexed triangle mesh: every three Indices pick three Vertices, each of which joins a
    /// position with a normal.
    /// </summary>
    public class TriangleMesh
    {
        public TriangleMesh(Vector3[] positions, UnitVector3[] normals, TriangleMeshVertex[] vertices, ushort[] indices)
        {
            Positions = positions;
            Normals = normals;
            Vertices = vertices;
            Indices = indices;
        }

        public Vector3[] Positions { get; }

        public UnitVector3[] Normals { get; }

        public TriangleMeshVertex[] Vertices { get; }

        public ushort[] Indices { get; }
    }
}
