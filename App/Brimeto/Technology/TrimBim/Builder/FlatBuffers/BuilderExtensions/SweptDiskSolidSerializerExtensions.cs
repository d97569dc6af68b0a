/*
 * Writes a container of swept disk solids into FlatBuffer vectors: one Directrix table per solid
 * describing its wire path, and a parallel vector of radii. SerializeDirectrixes first builds, for
 * every solid, its edge type tags, per-edge indexes and typed geometry vectors. It then creates
 * all Directrix tables, and finally the vector that holds them. SerializeRadiuses is independent
 * but walks the solids in the same order, so entry ii of both vectors describes the same solid.
 */
using System.Collections.Generic;
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Tekla.Common.Geometry.Topology;
using Brimeto.Technology.TrimBim.Fbs;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    internal static class SweptDiskSolidSerializerExtensions
    {
        internal static VectorOffset SerializeDirectrixes(
            this FlatBufferBuilder builder,
            SweptDiskSolidContainer sweptDiskSolidContainer)
        {
            // Create the offsets for the vectors of each directrix
            var typesOffsets = new VectorOffset[sweptDiskSolidContainer.SweptDiskSolids.Count];
            var indexesOffsets = new VectorOffset[sweptDiskSolidContainer.SweptDiskSolids.Count];
            var lineSegmentOffsets = new VectorOffset[sweptDiskSolidContainer.SweptDiskSolids.Count];
            var polyLineSegmentOffsets = new VectorOffset[sweptDiskSolidContainer.SweptDiskSolids.Count];
            var arcsOffsets = new VectorOffset[sweptDiskSolidContainer.SweptDiskSolids.Count];
            // Solids are visited from last to first, but each result is stored at its own index.
            // Only the position of the data in the buffer is reversed, not the pairing. All these
            // vectors must exist before any Directrix table is started.
            for (var ii = sweptDiskSolidContainer.SweptDiskSolids.Count -1; ii >= 0; ii--)
            {
                var wire = sweptDiskSolidContainer.SweptDiskSolids[ii].Wire;

                var types = new SegmentType[wire.Edges.Count];
                var indexes = new uint[wire.Edges.Count];
                var lineSegments = new List<Segment3>(wire.Edges.Count);
                var edgePolyLineSegments = new List<EdgePolyLineSegment3>(wire.Edges.Count);
                var arcs = new List<Arc3>(wire.Edges.Count);
                // Edges are also walked backwards, so each typed list holds its edges in reverse
                // wire order and indexes[jj] points into that reversed list. For example, edges
                // [Line, Arc, Line] give jj=2 → Line index 0, jj=1 → Arc index 0 and jj=0 → Line
                // index 1, so lineSegments holds edge 2 then edge 0.
                for (var jj = wire.Edges.Count - 1; jj >= 0; jj--)
                {
                    if (wire.Edges[jj] is EdgeLineSegment3 line3)
                    {
                        types[jj] = SegmentType.LineSegment;
                        // Keep the index correctly in sync with the lineSegments list index.
                        indexes[jj] = (uint) lineSegments.Count;
                        lineSegments.Add(line3.Segment);
                    }
                    else if (wire.Edges[jj] is EdgePolyLineSegment3 polyLine)
                    {
                        types[jj] = SegmentType.PolyLine;
                        // Keep the index correctly in sync with the edgePolyLineSegments list index.
                        indexes[jj] = (uint) edgePolyLineSegments.Count;
                        edgePolyLineSegments.Add(polyLine);
                    }
                    
                    // This test stands apart from the if/else above. An edge of none of the three
                    // kinds keeps the default type and index 0 and is added to no list.
                    if (wire.Edges[jj] is EdgeArc3 arc3)
                    {
                        types[jj] = SegmentType.Arc;
                        // Keep the index correctly in sync with the arcs list index.
                        indexes[jj] = (uint) arcs.Count;
                        arcs.Add(arc3.Arc);
                    }
                }

                // Types and indexes stay in wire order, indexed by jj, so entry jj describes
                // Edges[jj].
                typesOffsets[ii] = Directrix.CreateTypesVector(builder, types);
                indexesOffsets[ii] = Directrix.CreateIndexesVector(builder, indexes);
                // The casts to IList pick the EdgeLineSerializerExtensions.Serialize overload that
                // matches each element type.
                lineSegmentOffsets[ii] = EdgeLineSerializerExtensions.Serialize(builder, (IList<Segment3>) lineSegments);
                polyLineSegmentOffsets[ii] = EdgeLineSerializerExtensions.Serialize(builder, (IList<EdgePolyLineSegment3>) edgePolyLineSegments);
                arcsOffsets[ii] = EdgeLineSerializerExtensions.Serialize(builder, (IList<Arc3>) arcs);
            }
            
            var directrixOffsets = new Offset<Directrix>[sweptDiskSolidContainer.SweptDiskSolids.Count];
            // Tables are created in forward order from the stored offsets, so directrixOffsets[ii]
            // belongs to SweptDiskSolids[ii].
            for (var ii = 0; ii < sweptDiskSolidContainer.SweptDiskSolids.Count; ii++)
            {
                directrixOffsets[ii] = Directrix.CreateDirectrix(builder,
                    typesOffsets[ii], indexesOffsets[ii],
                    lineSegmentOffsets[ii], polyLineSegmentOffsets[ii], arcsOffsets[ii]);
            }

            var directrixesOffset = Fbs.SweptDiskSolidContainer.CreateDirectricesVector(builder, directrixOffsets);
            return directrixesOffset;
        }

        internal static VectorOffset SerializeRadiuses(
            this FlatBufferBuilder builder,
            SweptDiskSolidContainer sweptDiskSolidContainer)
        {
            // The array holds the radius values themselves, copied as doubles in solid order to
            // match the directrix vector.
            var radiusOffsets = new double[sweptDiskSolidContainer.SweptDiskSolids.Count];
            for (var ii = 0; ii < sweptDiskSolidContainer.SweptDiskSolids.Count; ii++)
            {
                radiusOffsets[ii] = sweptDiskSolidContainer.SweptDiskSolids[ii].Radius;
            }

            var vectorOffset = Fbs.SweptDiskSolidContainer.CreateRadiusVector(builder, radiusOffsets);
            return vectorOffset;
        }
    }
}
