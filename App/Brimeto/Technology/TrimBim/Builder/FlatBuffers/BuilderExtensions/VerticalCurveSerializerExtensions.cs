/*
 * Writes an alignment's vertical curve into a FlatBuffers VerticalCurve table. Segments are split
 * by concrete type into three typed arrays, while a parallel type array keeps the original order,
 * so a reader can walk the types and take the next entry from the matching typed array.
 * FlatBuffers cannot start a new object while a table is being built. For that reason all tag
 * strings come first, then the type vector, then each segment table and its vector, and only then
 * the root table that refers to their offsets.
 */
using System.Runtime.CompilerServices;
using Google.FlatBuffers;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    using Fbs;

    internal static class VerticalCurveSerializerExtensions
    {
        internal static Offset<VerticalCurve> Serialize(this FlatBufferBuilder builder, Alignment.VerticalCurve verticalCurve)
        {
            // The split happens once here so every later loop works on the same typed arrays and
            // their indices line up, for example lineSegmentStartTags[i] and lineSegmentEndTags[i]
            // belong to LineSegments[i].
            var segments = new Segments(verticalCurve.Segments);

            // Tag strings get a pass of their own before any segment table, because CreateString
            // cannot run while a table such as the one inside CreateVerticalLineSegment is open;
            // the saved offsets are passed in by index later.
            var lineSegmentStartTags = new StringOffset[segments.LineSegments.Length];
            var lineSegmentEndTags = new StringOffset[segments.LineSegments.Length];
            for (var i = 0; i < segments.LineSegments.Length; i++)
            {
                var segment = segments.LineSegments[i];
                lineSegmentStartTags[i] = builder.CreateString(segment.StartTag);
                lineSegmentEndTags[i] = builder.CreateString(segment.EndTag);
            }
            var arcStartTags = new StringOffset[segments.CircularArcs.Length];
            var arcEndTags = new StringOffset[segments.CircularArcs.Length];
            for (var i = 0; i < segments.CircularArcs.Length; i++)
            {
                var segment = segments.CircularArcs[i];
                arcStartTags[i] = builder.CreateString(segment.StartTag);
                arcEndTags[i] = builder.CreateString(segment.EndTag);
            }
            var parabolaStartTags = new StringOffset[segments.ParabolicArcs.Length];
            var parabolaEndTags = new StringOffset[segments.ParabolicArcs.Length];
            for (var i = 0; i < segments.ParabolicArcs.Length; i++)
            {
                var segment = segments.ParabolicArcs[i];
                parabolaStartTags[i] = builder.CreateString(segment.StartTag);
                parabolaEndTags[i] = builder.CreateString(segment.EndTag);
            }

            // Holds one entry per input segment in input order; for input [line, arc, line] it
            // holds [LineSegment, CircularArcSegment, LineSegment], while LineSegments has two
            // entries and CircularArcs one.
            var segmentTypesVectorOffset = VerticalCurve.CreateSegmentTypesVector(builder, segments.SegmentTypes);

            var lineSegmentOffsets = new Offset<VerticalLineSegment>[segments.LineSegments.Length];
            for (var i = 0; i < segments.LineSegments.Length; i++)
            {
                var segment = segments.LineSegments[i];
                lineSegmentOffsets[i] = VerticalLineSegment.CreateVerticalLineSegment(
                    builder,
                    lineSegmentStartTags[i],
                    lineSegmentEndTags[i],
                    segment.StartDistAlong,
                    segment.HorizontalLength,
                    segment.StartHeight,
                    segment.StartGradient);
            }
            // The vector is created only after every element table is finished; with no line
            // segments it is an empty vector.
            var lineSegmentsVectorOffset = VerticalCurve.CreateLineSegmentsVector(builder, lineSegmentOffsets);

            var circularArcOffsets = new Offset<VerticalCircularArcSegment>[segments.CircularArcs.Length];
            for (var i = 0; i < segments.CircularArcs.Length; i++)
            {
                var segment = segments.CircularArcs[i];
                circularArcOffsets[i] = VerticalCircularArcSegment.CreateVerticalCircularArcSegment(
                    builder,
                    arcStartTags[i],
                    arcEndTags[i],
                    segment.StartDistAlong,
                    segment.HorizontalLength,
                    segment.StartHeight,
                    segment.StartGradient,
                    segment.Radius,
                    segment.IsConvex);
            }
            var circularArcsVectorOffset = VerticalCurve.CreateCircularArcSegmentsVector(builder, circularArcOffsets);

            var parabolicArcOffsets = new Offset<VerticalParabolicArcSegment>[segments.ParabolicArcs.Length];
            for (var i = 0; i < segments.ParabolicArcs.Length; i++)
            {
                var segment = segments.ParabolicArcs[i];
                parabolicArcOffsets[i] = VerticalParabolicArcSegment.CreateVerticalParabolicArcSegment(
                    builder,
                    parabolaStartTags[i],
                    parabolaEndTags[i],
                    segment.StartDistAlong,
                    segment.HorizontalLength,
                    segment.StartHeight,
                    segment.StartGradient,
                    segment.ParabolaConstant,
                    segment.IsConvex);
            }
            var parabolicArcsVectorOffset = VerticalCurve.CreateParabolicArcSegmentsVector(builder, parabolicArcOffsets);

            // The root table is built last because its fields only reference data already in the
            // buffer; the returned offset is what the caller links into a parent table or finishes
            // the buffer with.
            return VerticalCurve.CreateVerticalCurve(
                builder,
                segmentTypesVectorOffset,
                lineSegmentsVectorOffset,
                circularArcsVectorOffset,
                parabolicArcsVectorOffset);
        }

        /// <summary>
        /// Read-only grouping of the input list by concrete segment type, built in two passes so
        /// each typed array is allocated with its exact size.
        /// </summary>
        private readonly struct Segments
        {
            public VerticalSegmentType[] SegmentTypes { get; }

            public Alignment.VerticalLineSegment[] LineSegments { get; }

            public Alignment.VerticalCircularArcSegment[] CircularArcs { get; }

            public Alignment.VerticalParabolicArcSegment[] ParabolicArcs { get; }

            public Segments(System.Collections.Generic.IList<Alignment.IVerticalSegment> segments)
            {
                var lineSegmentsCount = 0;
                var circularArcsCount = 0;
                var parabolicArcsCount = 0;

                // First pass only counts per type, so the arrays below never need resizing.
                foreach (var segment in segments)
                {
                    if (segment is Alignment.VerticalLineSegment)
                    {
                        lineSegmentsCount++;
                    }

                    if (segment is Alignment.VerticalCircularArcSegment)
                    {
                        circularArcsCount++;
                    }

                    if (segment is Alignment.VerticalParabolicArcSegment)
                    {
                        parabolicArcsCount++;
                    }
                }

                SegmentTypes = new VerticalSegmentType[segments.Count];
                LineSegments = new Alignment.VerticalLineSegment[lineSegmentsCount];
                CircularArcs = new Alignment.VerticalCircularArcSegment[circularArcsCount];
                ParabolicArcs = new Alignment.VerticalParabolicArcSegment[parabolicArcsCount];

                var lineSegmentIdx = 0;
                var arcIdx = 0;
                var parabolaIdx = 0;
                // Second pass records the type at the original position i and appends the segment
                // to its typed array with a running index, which keeps the relative order within
                // each type; for [parabola, line, parabola], input positions 0 and 2 become
                // ParabolicArcs[0] and ParabolicArcs[1].
                for (var i = 0; i < segments.Count; i++)
                {
                    if (segments[i] is Alignment.VerticalLineSegment segment)
                    {
                        SegmentTypes[i] = VerticalSegmentType.LineSegment;
                        LineSegments[lineSegmentIdx++] = segment;
                    }
                    else if (segments[i] is Alignment.VerticalCircularArcSegment arc)
                    {
                        SegmentTypes[i] = VerticalSegmentType.CircularArcSegment;
                        CircularArcs[arcIdx++] = arc;
                    }
                    else if (segments[i] is Alignment.VerticalParabolicArcSegment parabola)
                    {
                        SegmentTypes[i] = VerticalSegmentType.ParabolicArcSegment;
                        ParabolicArcs[parabolaIdx++] = parabola;
                    }
                }
            }
        }
    }
}
