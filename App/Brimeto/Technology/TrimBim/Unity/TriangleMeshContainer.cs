/*
 * Wraps a triangle mesh and exposes its corners, triangles, vertices, normals and origin through
 * read-only properties that forward to it. It also carries a separate UV list. The constructor
 * stores the mesh and the caller's UV list by reference and does not copy them, so later changes
 * the caller makes to either show through the properties.
 */
using System.Collections.Generic;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Shapes.Zkit;

namespace Brimeto.Technology.TrimBim.Unity
{
    using TriangleMesh = Tekla.Common.Geometry.Shapes.Zkit.TriangleMesh;
    public class TriangleMeshContainer
    {
        private  TriangleMesh Mesh;

        public IList<TriangleMesh.Corner> Corners
        {
            get => Mesh.Corners;
        }
        public IList<TriangleMesh.Triangle> Triangles
        {
            get => Mesh.Triangles;
        }
        public IList<TriangleMesh.Vertex> Vertices
        {
            get => Mesh.Vertices;
        }
        public IList<TriangleMesh.Normal> Normals
        {
            get => Mesh.Normals;
        }

        public Vector3 Origin
        {
            get => Mesh.Origin;
        }

        private List<Vector2> SimpleUVs;
        public List<Vector2> UVs
        {
            get
            {
                return SimpleUVs;
            }
        }

        public TriangleMeshContainer(TriangleMesh mesh, List<Vector2> uvs, bool simplify)
        {
            SimpleUVs = uvs;
            Mesh = mesh;
        }
    }
}
