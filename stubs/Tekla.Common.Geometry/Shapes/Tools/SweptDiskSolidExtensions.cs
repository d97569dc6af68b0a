// Stand-in for the swept-disk-solid tools of Tekla.Common.Geometry.Shapes.Tools: turns a swept
// disk solid into a faceted B-rep (a tube of quads with an end cap at each end).
using System;
using System.Collections.Generic;
using Tekla.Common.Geometry.Topology;

namespace Tekla.Common.Geometry.Shapes.Tools
{
    public static class SweptDiskSolidExtensions
    {
        /// <summary>
        /// The disk becomes a polygon with one corner per <paramref name="tessellation"/> step
        /// around the full circle, and arcs of the path are split into steps of at most that angle.
        /// Path points closer than <paramref name="tolerance"/> to the previous one are skipped.
        /// Faces are wound counter-clockwise seen from outside.
        /// </summary>
        public static FacetedBRep ConvertToFacetedBRep(this SweptDiskSolid sweptDiskSolid, Angle tessellation, double tolerance)
        {
            var path = GetPathPoints(sweptDiskSolid.Wire, tessellation, tolerance);
            var vertices = new List<Vector3>();
            var faces = new List<int[]>();
            if (path.Count < 2)
                return new FacetedBRep(vertices, faces.ToArray(), null);

            var sides = Math.Max(3, (int)Math.Round(Angle.FullCircle / tessellation, MidpointRounding.AwayFromZero));
            var radius = sweptDiskSolid.Radius;

            // Frame (u, v) perpendicular to the current direction; it is carried along the path by
            // the smallest rotation at each bend, so the rings do not twist.
            var direction = (path[1] - path[0]).GetNormalized();
            var u = AnyPerpendicular(direction);
            for (var i = 0; i < path.Count; i++)
            {
                var v = direction.Cross(u).GetNormalized();
                UnitVector3 next = direction;
                var hasNext = i + 1 < path.Count;
                if (hasNext)
                    next = (path[i + 1] - path[i]).GetNormalized();

                // At a bend the ring lies in the plane halfway between the two directions (a
                // mitre), found by moving each disk point along the incoming direction.
                var planeNormal = direction;
                // Near-reversals (over about 170 degrees) get no mitre, which would reach far out.
                if (i > 0 && hasNext && ((Vector3)direction + next).TryGetNormalized(out var bisector) && direction.Dot(bisector) > 0.1)
                    planeNormal = bisector;

                for (var k = 0; k < sides; k++)
                {
                    var angle = Angle.FullCircle * ((double)k / sides);
                    var offset = (Vector3)u * (radius * angle.Cos) + (Vector3)v * (radius * angle.Sin);
                    var along = -offset.Dot(planeNormal) / direction.Dot(planeNormal);
                    vertices.Add(path[i] + offset + (Vector3)direction * along);
                }

                if (hasNext)
                {
                    u = RotateFromTo(u, direction, next);
                    u = ((Vector3)u - (Vector3)next * next.Dot(u)).GetNormalized();
                    direction = next;
                }
            }

            // Side quads between consecutive rings; with u, v and the direction right-handed, the
            // order (k, k+1 on the next ring, ...) faces outwards.
            for (var i = 0; i + 1 < path.Count; i++)
            {
                var ring = i * sides;
                var nextRing = ring + sides;
                for (var k = 0; k < sides; k++)
                {
                    var k1 = (k + 1) % sides;
                    faces.Add(new[] { ring + k, ring + k1, nextRing + k1, nextRing + k });
                }
            }

            // Start cap faces against the path direction, end cap along it.
            var start = new int[sides];
            var end = new int[sides];
            var last = (path.Count - 1) * sides;
            for (var k = 0; k < sides; k++)
            {
                start[k] = sides - 1 - k;
                end[k] = last + k;
            }

            faces.Add(start);
            faces.Add(end);
            return new FacetedBRep(vertices, faces.ToArray(), null);
        }

        private static List<Vector3> GetPathPoints(Wire wire, Angle tessellation, double tolerance)
        {
            var points = new List<Vector3>();

            void Add(Vector3 point)
            {
                if (points.Count == 0 || points[points.Count - 1].DistanceTo(point) > tolerance)
                    points.Add(point);
            }

            foreach (var edge in wire.Edges)
            {
                switch (edge)
                {
                    case EdgeLineSegment3 line:
                        Add(line.Segment.NegativeEnd);
                        Add(line.Segment.PositiveEnd);
                        break;
                    case EdgePolyLineSegment3 polyLine:
                        foreach (var point in polyLine.Vertices)
                            Add(point);
                        break;
                    case EdgeArc3 arcEdge:
                        var arc = arcEdge.Arc;
                        var steps = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.DeltaAngle / tessellation)));
                        for (var s = 0; s <= steps; s++)
                            Add(arc.GetEdgePoint(arc.DeltaAngle * ((double)s / steps)));
                        break;
                }
            }

            return points;
        }

        // Rodrigues' rotation of `vector` by the rotation that turns `from` into `to`.
        private static UnitVector3 RotateFromTo(UnitVector3 vector, UnitVector3 from, UnitVector3 to)
        {
            var axis = from.Cross(to);
            var sin = axis.Length;
            var cos = from.Dot(to);
            if (sin < 1e-12)
                return vector;
            var k = axis / sin;
            Vector3 x = vector;
            var rotated = x * cos + k.Cross(x) * sin + k * (k.Dot(x) * (1 - cos));
            return rotated.GetNormalized();
        }

        private static UnitVector3 AnyPerpendicular(UnitVector3 direction)
        {
            var ax = Math.Abs(direction.X);
            var ay = Math.Abs(direction.Y);
            var az = Math.Abs(direction.Z);
            var axis = ax <= ay && ax <= az ? UnitVector3.UnitX : ay <= az ? UnitVector3.UnitY : UnitVector3.UnitZ;
            return direction.Cross(axis).GetNormalized();
        }
    }
}
