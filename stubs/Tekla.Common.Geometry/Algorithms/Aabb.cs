// Stand-in for Tekla.Common.Geometry.Algorithms.Aabb: the box kept per item by the box tree.
namespace Tekla.Common.Geometry.Algorithms
{
    public struct Aabb
    {
        public Aabb(Vector3 min, Vector3 max)
        {
            Min = Vector3.Min(min, max);
            Max = Vector3.Max(min, max);
        }

        public Vector3 Min { get; }

        public Vector3 Max { get; }

        public Vector3 Center => (Min + Max) * 0.5;

        public Aabb CreateMergedWith(Aabb other) => new Aabb(Vector3.Min(Min, other.Min), Vector3.Max(Max, other.Max));

        public bool Intersects(AxisAlignedBox3 box) =>
            Min.X <= box.Max.X && Max.X >= box.Min.X &&
            Min.Y <= box.Max.Y && Max.Y >= box.Min.Y &&
            Min.Z <= box.Max.Z && Max.Z >= box.Min.Z;

        /// <summary>
        /// Slab test: true when the ray meets the box; <paramref name="entry"/> is the distance
        /// along the ray where it enters (0 when it starts inside).
        /// </summary>
        public bool IntersectsRay(Ray3 ray, out double entry)
        {
            entry = 0;
            var exit = double.MaxValue;
            if (!Slab(ray.Origin.X, ray.Direction.X, Min.X, Max.X, ref entry, ref exit)) return false;
            if (!Slab(ray.Origin.Y, ray.Direction.Y, Min.Y, Max.Y, ref entry, ref exit)) return false;
            return Slab(ray.Origin.Z, ray.Direction.Z, Min.Z, Max.Z, ref entry, ref exit);
        }

        private static bool Slab(double origin, double direction, double min, double max, ref double entry, ref double exit)
        {
            if (direction == 0)
                return origin >= min && origin <= max;
            var t1 = (min - origin) / direction;
            var t2 = (max - origin) / direction;
            if (t1 > t2)
                (t1, t2) = (t2, t1);
            if (t1 > entry) entry = t1;
            if (t2 < exit) exit = t2;
            return entry <= exit;
        }

        public static explicit operator Aabb(AxisAlignedBox3 box) => new Aabb(box.Min, box.Max);
    }
}
