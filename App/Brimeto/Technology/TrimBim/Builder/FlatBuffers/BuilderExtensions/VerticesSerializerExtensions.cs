/*
 * Writes vertex positions into FlatBuffers vectors of inline structs, either alone or paired with
 * per-vertex texture coordinates or normals. Each method opens a vector sized to the vertex count,
 * adds one struct per vertex and closes it. The returned offset is meant to be stored in a BRep or
 * BRepWithUV table built afterwards.
 */
using Google.FlatBuffers;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    using Fbs;
    using System.Collections.ObjectModel;
    using Tekla.Common.Geometry;

    internal static class VerticesSerializerExtensions
    {
        internal static VectorOffset SerializeVerticesWithTexture(this FlatBufferBuilder builder, ReadOnlyCollection<Vector3> vertices, Vector2[] uvs)
        {
            BRepWithUV.StartVerticesVector(builder, vertices.Count);

            // The builder fills the buffer from its end toward the front, so structs are added
            // from the last vertex to the first and then read back in index order; uvs needs at
            // least vertices.Count entries.
            for (var i = vertices.Count - 1; i >= 0; --i)
            {
                var vertex = vertices[i];
                var uv = uvs[i];
                // Coordinates are narrowed from double to float, so large world coordinates lose
                // precision.
                PositionUV.CreatePositionUV(builder, (float)vertex.X, (float)vertex.Y, (float)vertex.Z, (float)uv.X, (float)uv.Y);
            }

            var verticesOffset = builder.EndVector();
            return verticesOffset;
        }

        internal static VectorOffset SerializeVerticesWithNormals(this FlatBufferBuilder builder, ReadOnlyCollection<Vector3> vertices, UnitVector3[] normals)
        {
            BRepWithUV.StartVerticesVector(builder, vertices.Count);

            for (var i = vertices.Count - 1; i >= 0; --i)
            {
                var vertex = vertices[i];
                // Normals are matched to vertices by index, so the array needs at least
                // vertices.Count entries.
                var normal = normals[i];
                PositionNormal.CreatePositionNormal(builder, (float)vertex.X, (float)vertex.Y, (float)vertex.Z, (float)normal.X, (float)normal.Y, (float)normal.Z);
            }

            var verticesOffset = builder.EndVector();
            return verticesOffset;
        }

        internal static VectorOffset SerializeVertices(this FlatBufferBuilder builder, ReadOnlyCollection<Vector3> vertices)
        {
            BRep.StartVerticesVector(builder, vertices.Count);

            for (var i = vertices.Count - 1; i >= 0; --i)
            {
                PrimitiveSerializer.SerializeAsFloat(builder, vertices[i]);
            }

            var verticesOffset = builder.EndVector();
            return verticesOffset;
        }
    }
}
