// Stand-in for Tekla.Common.Geometry.DistanceSegment3: distance queries between a segment and
// other primitives.
using System;

namespace Tekla.Common.Geometry
{
    public static class DistanceSegment3
    {
        /// <summary>The shortest distance between the segment and the ray.</summary>
        public static double DistanceTo(Segment3 segment, Ray3 ray)
        {
            Solve(segment, ray, out var onSegment, out var onRay);
            return onSegment.DistanceTo(onRay);
        }

        /// <summary>The point of the segment that is closest to the ray.</summary>
        public static Vector3 ClosestPointTo(Segment3 segment, Ray3 ray)
        {
            Solve(segment, ray, out var onSegment, out _);
            return onSegment;
        }

        // Minimises |P0 + s*u - (O + t*d)| over s in [0, 1] and t >= 0. The function is convex, so
        // the minimum is the free critical point when it is feasible, else it lies on one of the
        // boundary lines s = 0, s = 1 or t = 0, each solved exactly.
        private static void Solve(Segment3 segment, Ray3 ray, out Vector3 onSegment, out Vector3 onRay)
        {
            var p0 = segment.NegativeEnd;
            var u = segment.PositiveEnd - p0;
            var o = ray.Origin;
            Vector3 d = ray.Direction;
            var w = p0 - o;
            var a = u.Dot(u);
            var b = u.Dot(d);
            var e = w.Dot(d);
            var c = u.Dot(w);
            var denominator = a - b * b; // d is unit length

            var best = double.MaxValue;
            onSegment = p0;
            onRay = o;

            void Consider(double s, double t, ref Vector3 bestSegment, ref Vector3 bestRay, ref double bestDistance)
            {
                var ps = p0 + u * s;
                var pr = o + d * t;
                var dist = (ps - pr).SquaredLength;
                if (dist < bestDistance)
                {
                    bestDistance = dist;
                    bestSegment = ps;
                    bestRay = pr;
                }
            }

            if (denominator > 1e-12 * Math.Max(a, 1))
            {
                var s = (b * e - c) / denominator;
                var t = (a * e - b * c) / denominator;
                if (s >= 0 && s <= 1 && t >= 0)
                    Consider(s, t, ref onSegment, ref onRay, ref best);
            }

            // s = 0 and s = 1: the closest ray point to a segment end.
            Consider(0, Math.Max(0, e), ref onSegment, ref onRay, ref best);
            Consider(1, Math.Max(0, e + b), ref onSegment, ref onRay, ref best);
            // t = 0: the closest segment point to the ray origin.
            var s0 = a > 0 ? Math.Clamp(-c / a, 0, 1) : 0;
            Consider(s0, 0, ref onSegment, ref onRay, ref best);
        }
    }
}
