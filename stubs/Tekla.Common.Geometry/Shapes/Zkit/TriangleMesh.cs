// Stand-in for Tekla.Common.Geometry.Shapes.Zkit.TriangleMesh: a compact render mesh. Vertices
// (floats, relative to Origin) and normals are shared through corners, each corner pairing one
// normal with one vertex; triangles index corners. The lists are kept as given, not copied; the
// line lists and the cost are taken but not kept, as nothing reads them.
using System.Collections.Generic;

namespace Tekla.Common.Geometry.Shapes.Zkit
{
    public class TriangleMesh
    {
        public TriangleMesh(
            Vector3 origin,
            IList<Normal> normals,
            IList<Vertex> vertices,
            IList<EdgeLine> edgeLines,
            IList<SurfaceLine> surfaceLines,
            IList<Line> lines,
            IList<Corner> corners,
            IList<Triangle> triangles,
            IList<ReferenceLine> referenceLines,
            double cost)
        {
            Origin = origin;
            Normals = normals;
            Vertices = vertices;
            Corners = corners;
            Triangles = triangles;
        }

        public Vector3 Origin { get; }

        public IList<Normal> Normals { get; }

        public IList<Vertex> Vertices { get; }

        public IList<Corner> Corners { get; }

        public IList<Triangle> Triangles { get; }

        public struct Vertex
        {
            public Vertex(float x, float y, float z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public float X { get; }

            public float Y { get; }

            public float Z { get; }
        }

        public struct Normal
        {
            public Normal(float x, float y, float z)
            {
                X = x;
                Y = y;
                Z = z;
            }

            public float X { get; }

            public float Y { get; }

            public float Z { get; }
        }

        public struct Corner
        {
            public Corner(ushort normalIndex, ushort vertexIndex)
            {
                NormalIndex = normalIndex;
                VertexIndex = vertexIndex;
            }

            public ushort NormalIndex { get; }

            public ushort VertexIndex { get; }
        }

        /// <summary>Three corner indices.</summary>
        public struct Triangle
        {
            public Triangle(ushort v0, ushort v1, ushort v2)
            {
                V0 = v0;
                V1 = v1;
                V2 = v2;
            }

            public ushort V0 { get; }

            public ushort V1 { get; }

            public ushort V2 { get; }
        }

        /// <summary>A feature edge line (the parts only pass empty lists).</summary>
        public struct EdgeLine
        {
        }

        /// <summary>A surface line (the parts only pass empty lists).</summary>
        public struct SurfaceLine
        {
        }

        /// <summary>A free line (the parts only pass empty lists).</summary>
        public struct Line
        {
        }

        /// <summary>A reference line (the parts only pass empty lists).</summary>
        public struct ReferenceLine
        {
        }
    }
}
