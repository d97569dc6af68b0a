using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// An indexed triangle mesh with texture coordinates; uv i belongs to position i.
    /// </summary>
    public class TexturedTriangleMesh
    {
        public TexturedTriangleMesh(Vector3[] positions, UnitVector3[] normals, Vector2[] uvs, TexturedTriangleMeshVertex[] vertices, ushort[] indices)
        {
            Positions = positions;
            Normals = normals;
            UVs = uvs;
            Vertices = vertices;
            Indices = indices;
        }

        public Vector3[] Positions { get; }

        public UnitVector3[] Normals { get; }

        public Vector2[] UVs { get; }

        public TexturedTriangleMeshVertex[] Vertices { get; }

        public ushort[] Indices { get; }
    }
}
