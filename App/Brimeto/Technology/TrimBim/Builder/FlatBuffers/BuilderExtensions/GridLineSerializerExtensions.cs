/*
 * Writes named grid axes into a FlatBuffer. One overload takes straight grid segments and the
 * other takes grid arcs, each paired with its axis tag string. Both make two passes over the same
 * list. The first pass creates every tag string, and the second builds one table per item that
 * refers to its string by the same index and embeds the geometry inline. Each overload returns a
 * vector of those tables, in input order, for the caller to attach to a parent table.
 */
using System.Collections.Generic;
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Brimeto.Technology.TrimBim.Fbs;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    internal static class GridLineSerializerExtensions
    {
        /// <summary>
        /// All tag strings are created before any table is started, because FlatBufferBuilder
        /// cannot create a string while a table is open. axisTagStrings[ii] is the string for
        /// gridLineSegments[ii], so both loops must walk the list in the same order.
        /// </summary>
        internal static VectorOffset Serialize(this FlatBufferBuilder builder, IList<KeyValuePair<string, Segment3>> gridLineSegments)
        {
            // Create the strings
            var axisTagStrings = new StringOffset[gridLineSegments.Count];
            for (var ii = 0; ii < gridLineSegments.Count; ii++)
            {
                var gridLineSegment = gridLineSegments[ii];
                axisTagStrings[ii] = builder.CreateString(gridLineSegment.Key);
            }
            
            var gridLineSegmentOffsets = new Offset<GridLineSegment>[gridLineSegments.Count];
            for (var ii = 0; ii < gridLineSegments.Count; ii++)
            {
                // The table opened here stays open until EndGridLineSegment below. In between,
                // only the prebuilt string offset and the inline Line3d struct are added, so no
                // other object may be created in this span.
                GridLineSegment.StartGridLineSegment(builder);

                var gridLineSegment = gridLineSegments[ii];
                GridLineSegment.AddAxisTag(builder, axisTagStrings[ii]);
                
                // Line3d is written as six doubles, negative end first and then positive end,
                // directly inside the open table. That is why it is created after
                // StartGridLineSegment rather than before it.
                var lineSegment3dOffset = Line3d.CreateLine3d(builder,
                    gridLineSegment.Value.NegativeEnd.X,
                    gridLineSegment.Value.NegativeEnd.Y,
                    gridLineSegment.Value.NegativeEnd.Z,
                    gridLineSegment.Value.PositiveEnd.X,
                    gridLineSegment.Value.PositiveEnd.Y,
                    gridLineSegment.Value.PositiveEnd.Z);
                GridLineSegment.AddLineSegment(builder, lineSegment3dOffset);

                gridLineSegmentOffsets[ii] = GridLineSegment.EndGridLineSegment(builder);
            }

            // An empty list yields an empty vector of tables.
            var vectorOffset = builder.CreateVectorOfTables(gridLineSegmentOffsets);
            return vectorOffset;
        }
        
        /// <summary>
        /// Uses the same two-pass layout as the segment overload. The arc geometry goes through
        /// PrimitiveSerializer.Serialize, which writes the double-precision Arc3d struct inline
        /// while the GridArc table is open.
        /// </summary>
        internal static VectorOffset Serialize(this FlatBufferBuilder builder, IList<KeyValuePair<string, Arc3>> gridArcs)
        {
            // Create the strings
            var axisTagStrings = new StringOffset[gridArcs.Count];
            for (var ii = 0; ii < gridArcs.Count; ii++)
            {
                var gridLineSegment = gridArcs[ii];
                axisTagStrings[ii] = builder.CreateString(gridLineSegment.Key);
            }
            
            var gridLineSegmentOffsets = new Offset<GridArc>[gridArcs.Count];
            for (var ii = 0; ii < gridArcs.Count; ii++)
            {
                GridArc.StartGridArc(builder);

                var gridArc = gridArcs[ii];
                GridArc.AddAxisTag(builder, axisTagStrings[ii]);
                
                var arcOffset = PrimitiveSerializer.Serialize(builder, gridArc.Value);
                GridArc.AddArc(builder, arcOffset);

                gridLineSegmentOffsets[ii] = GridArc.EndGridArc(builder);
            }

            var vectorOffset = builder.CreateVectorOfTables(gridLineSegmentOffsets);
            return vectorOffset;
        }
    }
}
