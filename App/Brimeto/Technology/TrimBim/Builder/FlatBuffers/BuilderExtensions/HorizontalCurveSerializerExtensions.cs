/*
 * Converts an alignment horizontal curve into its FlatBuffer table. It splits the mixed segment
 * list into one typed vector per segment kind, plus a parallel vector of type tags. A first pass
 * counts each kind to size the arrays. A second pass fills the tag array in original order and
 * appends each segment to its kind's array. Every vector is then created before the
 * HorizontalCurve table is assembled from their offsets.
 */
using Google.FlatBuffers;
using Brimeto.Technology.TrimBim.Fbs;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    internal static class HorizontalCurveSerializerExtensions
    {
        internal static Offset<HorizontalCurve> Serialize(this FlatBufferBuilder builder, Alignment.HorizontalCurve horizontalCurve)
        {
            var lineSegmentsCount = 0;
            var circularArcSegmentsCount = 0;
            var clothoidArcSegmentsCount = 0;
            var transitionArcSegmentsCount = 0;
            // This counting pass sets the exact array lengths below, so its type tests must match
            // those in the filling loop. clothoidArcSegmentsCount is not incremented anywhere, so
            // it stays 0.
            foreach (var segment in horizontalCurve.Segments)
            {
                if (segment is Alignment.HorizontalLineSegment)
                {
                    lineSegmentsCount++;
                }

                if (segment is Alignment.HorizontalCircularArcSegment)
                {
                    circularArcSegmentsCount++;
                }

                if (segment is Alignment.HorizontalTransitionArcSegment)
                {
                    transitionArcSegmentsCount++;
                }
            }

            var segmentTypes = new HorizontalSegmentType[horizontalCurve.Segments.Count];

            var lineSegments = new Alignment.HorizontalLineSegment[lineSegmentsCount];

            var circularArcSegments = new Alignment.HorizontalCircularArcSegment[circularArcSegmentsCount];

            var transitionArcSegments = new Alignment.HorizontalTransitionArcSegment[transitionArcSegmentsCount];

            var lineSegmentsIndex = 0;
            var circularArcSegmentsIndex = 0;
            var transitionArcSegmentsIndex = 0;
            // segmentTypes keeps the curve's original order, while each typed array keeps the
            // relative order of its own kind. For example, tags [Line, Arc, Line] pair with
            // lineSegments [s0, s2] and circularArcSegments [s1]. A segment of none of the three
            // kinds leaves its tag at the enum default and is stored nowhere.
            for (var ii = 0; ii < horizontalCurve.Segments.Count; ii++)
            {
                if (horizontalCurve.Segments[ii] is Alignment.HorizontalLineSegment lineSegment)
                {
                    segmentTypes[ii] = HorizontalSegmentType.LineSegment;
                    lineSegments[lineSegmentsIndex++] = lineSegment;
                }
                else if (horizontalCurve.Segments[ii] is Alignment.HorizontalCircularArcSegment circularArcSegment)
                {
                    segmentTypes[ii] = HorizontalSegmentType.CircularArcSegment;
                    circularArcSegments[circularArcSegmentsIndex++] = circularArcSegment;
                }
                else if (horizontalCurve.Segments[ii] is Alignment.HorizontalTransitionArcSegment transitArcSegment)
                {
                    segmentTypes[ii] = HorizontalSegmentType.TransientCurveSegment;
                    transitionArcSegments[transitionArcSegmentsIndex++] = transitArcSegment;
                }
            }

            // All vectors are created here, before CreateHorizontalCurve opens its table, since a
            // vector cannot be built while a table is open.
            var segmentsTypesOffset = HorizontalCurve.CreateSegmentTypesVector(builder, segmentTypes);
            // The overload is chosen by array type, so each typed array reaches its matching
            // PrimitiveSerializer method.
            var lineSegmentsOffset = PrimitiveSerializer.Serialize(builder, lineSegments);
            var circularArcSegmentsOffset = PrimitiveSerializer.Serialize(builder, circularArcSegments);
            // Starting and immediately ending a vector with a count of zero yields an empty
            // clothoid vector offset.
            HorizontalCurve.StartClothoidalArcSegmentsVector(builder, clothoidArcSegmentsCount);
            var clothoidArcSegmentsOffset = builder.EndVector();
            var horizontalTransitionArcSegmentsOffset = PrimitiveSerializer.Serialize(builder, transitionArcSegments);

            // StartAlongDistance is written as a scalar alongside the five vector offsets.
            return HorizontalCurve.CreateHorizontalCurve(builder,
                horizontalCurve.StartAlongDistance,
                segmentsTypesOffset,
                lineSegmentsOffset,
                circularArcSegmentsOffset,
                clothoidArcSegmentsOffset,
                horizontalTransitionArcSegmentsOffset);
        }
    }
}
