using System.Collections.Generic;
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Topology;
using Brimeto.Technology.TrimBim.Fbs;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    /// <summary>
    /// Writes the per-type edge vectors of a directrix (lines, polylines, arcs) in single precision;
    /// element i of each vector is entry i of the list.
    /// </summary>
    internal static class EdgeLineSerializerExtensions
    {
        internal static VectorOffset Serialize(this FlatBufferBuilder builder, IList<Segment3> lineSegments)
        {
            // Structs are written back to front so the vector keeps the list order.
            Directrix.StartLineSegmentsVector(builder, lineSegments.Count);
            for (var i = lineSegments.Count - 1; i >= 0; i--)
            {
                builder.SerializeAsFloat(lineSegments[i]);
            }

            return builder.EndVector();
        }

        internal static VectorOffset Serialize(this FlatBufferBuilder builder, IList<EdgePolyLineSegment3> polyLines)
        {
            var polyLineOffsets = new Offset<PolyLine>[polyLines.Count];
            for (var i = 0; i < polyLines.Count; i++)
            {
                var vertices = polyLines[i].Vertices;
                PolyLine.StartVerticesVector(builder, vertices.Count);
                for (var v = vertices.Count - 1; v >= 0; v--)
                {
                    builder.SerializeAsFloat(vertices[v]);
                }

                polyLineOffsets[i] = PolyLine.CreatePolyLine(builder, builder.EndVector());
            }

            return Directrix.CreatePolyLineSegmentsVector(builder, polyLineOffsets);
        }

        internal static VectorOffset Serialize(this FlatBufferBuilder builder, IList<Arc3> arcs)
        {
            Directrix.StartArcsVector(builder, arcs.Count);
            for (var i = arcs.Count - 1; i >= 0; i--)
            {
                builder.SerializeAsFloat(arcs[i]);
            }

            return builder.EndVector();
        }
    }
}
