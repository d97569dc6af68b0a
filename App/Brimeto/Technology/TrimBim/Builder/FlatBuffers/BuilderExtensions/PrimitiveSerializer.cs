/*
 * Shared helpers that write geometry primitives and horizontal alignment segments in FlatBuffer
 * form. The point, segment and arc methods emit inline structs, either in single precision
 * (SerializeAsFloat, which narrows each double to float) or in double precision. Callers therefore
 * invoke them while the enclosing table is open and add the result at once. The three array
 * overloads each build a vector of segment tables for HorizontalCurve, creating all tag strings
 * first and then one table per segment. CreateType maps the alignment transition kind onto the
 * schema enum.
 */
using Google.FlatBuffers;
using Tekla.Common.Geometry;
using Brimeto.Technology.TrimBim.Fbs;

namespace Brimeto.Technology.TrimBim.Builder.FlatBuffers.BuilderExtensions
{
    internal static class PrimitiveSerializer
    {
        /// <summary>
        /// Each component is narrowed by a cast, so large coordinates lose digits. For example,
        /// 1234567.891 is stored as 1234567.875, since floats near that size are spaced 0.125
        /// apart.
        /// </summary>
        public static Offset<Vec3f> SerializeAsFloat(this FlatBufferBuilder builder, Vector3 vec)
        {
            return Vec3f.CreateVec3f(builder, (float) vec.X, (float) vec.Y, (float) vec.Z);
        }

        public static Offset<Vec3d> Serialize(this FlatBufferBuilder builder, Vector3 vec)
        {
            return Vec3d.CreateVec3d(builder, vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// UnitVector3 and Vector3 both map to the same Vec3d layout.
        /// </summary>
        public static Offset<Vec3d> Serialize(this FlatBufferBuilder builder, UnitVector3 vec)
        {
            return Vec3d.CreateVec3d(builder, vec.X, vec.Y, vec.Z);
        }

        /// <summary>
        /// NegativeEnd is written first, then PositiveEnd, the same order the grid line Line3d
        /// uses.
        /// </summary>
        public static Offset<Line3f> SerializeAsFloat(this FlatBufferBuilder builder, Segment3 segment)
        {
            return Line3f.CreateLine3f(builder, 
                (float)segment.NegativeEnd.X,
                (float)segment.NegativeEnd.Y,
                (float)segment.NegativeEnd.Z,
                (float)segment.PositiveEnd.X,
                (float)segment.PositiveEnd.Y,
                (float)segment.PositiveEnd.Z);
        }

        /// <summary>
        /// The arc is reduced to its center, plane normal, the radius direction at StartAngle, the
        /// radius, and the swept DeltaAngle in radians, all narrowed to float. The start angle
        /// itself is not stored.
        /// </summary>
        public static Offset<Arc3f> SerializeAsFloat(this FlatBufferBuilder builder, Arc3 arc)
        {
            var center = arc.Circle.Center;
            var normal = arc.Circle.Normal;
            var start = arc.Circle.GetRadiusDirection(arc.StartAngle);
            var r = arc.Circle.Radius;
            var angle = arc.DeltaAngle;

            return Arc3f.CreateArc3f(builder,
                (float) center.X,
                (float) center.Y,
                (float) center.Z,
                (float) normal.X,
                (float) normal.Y,
                (float) normal.Z,
                (float) start.X,
                (float) start.Y,
                (float) start.Z,
                (float) r,
                (float) angle.Radians);
        }
        
        /// <summary>
        /// Double-precision twin of the float method above, with identical field order. The grid
        /// arc serializer uses this one.
        /// </summary>
        public static Offset<Arc3d> Serialize(this FlatBufferBuilder builder, Arc3 arc)
        {
            var center = arc.Circle.Center;
            var normal = arc.Circle.Normal;
            var start = arc.Circle.GetRadiusDirection(arc.StartAngle);
            var r = arc.Circle.Radius;
            var angle = arc.DeltaAngle;

            return Arc3d.CreateArc3d(builder,
                center.X,
                center.Y,
                center.Z,
                normal.X,
                normal.Y,
                normal.Z,
                start.X,
                start.Y,
                start.Z,
                r,
                angle.Radians);
        }

        /// <summary>
        /// Tag strings are created in a first pass because a string cannot be created while a
        /// HorizontalLineSegment table is open. startTags[ii] and endTags[ii] belong to
        /// segments[ii].
        /// </summary>
        public static VectorOffset Serialize(this FlatBufferBuilder builder, Alignment.HorizontalLineSegment[] segments)
        {
            // Create the pre-string offsets
            var startTags = new StringOffset[segments.Length];
            var endTags = new StringOffset[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                startTags[ii] = builder.CreateString(segments[ii].StartTag);
                endTags[ii] = builder.CreateString(segments[ii].EndTag);
            }

            var lineSegmentOffsets = new Offset<HorizontalLineSegment>[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                var segment = segments[ii];
                HorizontalLineSegment.StartHorizontalLineSegment(builder);
                
                HorizontalLineSegment.AddStartTag(builder, startTags[ii]);
                HorizontalLineSegment.AddEndTag(builder, endTags[ii]);

                // Only X and Y of the start point are kept. Vec2d is built inline inside the open
                // table, right before it is added.
                var startPointOffset = Vec2d.CreateVec2d(builder, segment.StartPoint.X, segment.StartPoint.Y);
                HorizontalLineSegment.AddStartPoint(builder, startPointOffset);
                // StartDirection is stored as its value in radians.
                HorizontalLineSegment.AddStartDirection(builder, segment.StartDirection.Radians);
                HorizontalLineSegment.AddSegmentLength(builder, segment.SegmentLength);

                lineSegmentOffsets[ii] = HorizontalLineSegment.EndHorizontalLineSegment(builder);
            }

            // An empty array yields an empty vector. The caller sizes the array from its own
            // count, so a curve with no line segments still gets this field.
            return HorizontalCurve.CreateLineSegmentsVector(builder, lineSegmentOffsets);
        }

        /// <summary>
        /// Same two-pass layout as the line overload, with the radius and the turning sense (IsCCW)
        /// added to each table.
        /// </summary>
        public static VectorOffset Serialize(this FlatBufferBuilder builder, Alignment.HorizontalCircularArcSegment[] segments)
        {
            // Create the pre-string offsets
            var startTags = new StringOffset[segments.Length];
            var endTags = new StringOffset[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                startTags[ii] = builder.CreateString(segments[ii].StartTag);
                endTags[ii] = builder.CreateString(segments[ii].EndTag);
            }

            var arcSegmentOffsets = new Offset<HorizontalCircularArcSegment>[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                var segment = segments[ii];
                HorizontalCircularArcSegment.StartHorizontalCircularArcSegment(builder);
                HorizontalCircularArcSegment.AddStartTag(builder, startTags[ii]);
                HorizontalCircularArcSegment.AddEndTag(builder, endTags[ii]);

                var startPointOffset = Vec2d.CreateVec2d(builder, segment.StartPoint.X, segment.StartPoint.Y);
                HorizontalCircularArcSegment.AddStartPoint(builder, startPointOffset);
                HorizontalCircularArcSegment.AddStartDirection(builder, segment.StartDirection.Radians);
                HorizontalCircularArcSegment.AddSegmentLength(builder, segment.SegmentLength);
                HorizontalCircularArcSegment.AddRadius(builder, segment.Radius);
                HorizontalCircularArcSegment.AddIsCCW(builder, segment.IsCCW);

                arcSegmentOffsets[ii] = HorizontalCircularArcSegment.EndHorizontalCircularArcSegment(builder);
            }

            return HorizontalCurve.CreateCircularArcSegmentsVector(builder, arcSegmentOffsets);
        }
        
        /// <summary>
        /// Transition segments store both end radii, each with its own CCW flag, plus the curve
        /// kind converted by CreateType.
        /// </summary>
        public static VectorOffset Serialize(this FlatBufferBuilder builder, Alignment.HorizontalTransitionArcSegment[] segments)
        {
            // Create the pre-string offsets
            var startTags = new StringOffset[segments.Length];
            var endTags = new StringOffset[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                startTags[ii] = builder.CreateString(segments[ii].StartTag);
                endTags[ii] = builder.CreateString(segments[ii].EndTag);
            }

            var arcSegmentOffsets = new Offset<HorizontalTransitionArcSegment>[segments.Length];
            for (var ii = 0; ii < segments.Length; ii++)
            {
                var segment = segments[ii];
                HorizontalTransitionArcSegment.StartHorizontalTransitionArcSegment(builder);
                HorizontalTransitionArcSegment.AddStartTag(builder, startTags[ii]);
                HorizontalTransitionArcSegment.AddEndTag(builder, endTags[ii]);

                var startPointOffset = Vec2d.CreateVec2d(builder, segment.StartPoint.X, segment.StartPoint.Y);
                HorizontalTransitionArcSegment.AddStartPoint(builder, startPointOffset);
                HorizontalTransitionArcSegment.AddStartDirection(builder, segment.StartDirection.Radians);
                HorizontalTransitionArcSegment.AddSegmentLength(builder, segment.SegmentLength);
                HorizontalTransitionArcSegment.AddStartRadius(builder, segment.StartRadius);
                HorizontalTransitionArcSegment.AddEndRadius(builder, segment.EndRadius);
                HorizontalTransitionArcSegment.AddIsStartRadiusCCW(builder, segment.IsStartCCW);
                HorizontalTransitionArcSegment.AddIsEndRadiusCCW(builder, segment.IsEndCCW);
                // CreateType only returns an enum value, so calling it inside the open table
                // creates no builder objects. If it throws, the table is left unfinished.
                HorizontalTransitionArcSegment.AddType(builder, CreateType(segment.Type));

                arcSegmentOffsets[ii] = HorizontalTransitionArcSegment.EndHorizontalTransitionArcSegment(builder);
            }

            return HorizontalCurve.CreateTransitionArcSegmentsVector(builder, arcSegmentOffsets);
        }

        /// <summary>
        /// Maps the two enums one to one by member name. Any value outside the six listed cases
        /// throws ArgumentOutOfRangeException, which aborts the whole curve serialization.
        /// </summary>
        private static HorizontalTransitionCurveType CreateType(
            Alignment.HorizontalTransitionCurveType segmentType)
        {
            switch (segmentType)
            {
                case Alignment.HorizontalTransitionCurveType.BiquadraticParabola:
                    return HorizontalTransitionCurveType.BiquadraticParabola;
                case Alignment.HorizontalTransitionCurveType.BlossCurve:
                    return HorizontalTransitionCurveType.BlossCurve;
                case Alignment.HorizontalTransitionCurveType.ClothoidCurve:
                    return HorizontalTransitionCurveType.ClothoidCurve;
                case Alignment.HorizontalTransitionCurveType.CosineCurve:
                    return HorizontalTransitionCurveType.CosineCurve;
                case Alignment.HorizontalTransitionCurveType.CubicParabola:
                    return HorizontalTransitionCurveType.CubicParabola;
                case Alignment.HorizontalTransitionCurveType.SineCurve:
                    return HorizontalTransitionCurveType.SineCurve;
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(segmentType), segmentType, null);
            }
        }
    }
}
