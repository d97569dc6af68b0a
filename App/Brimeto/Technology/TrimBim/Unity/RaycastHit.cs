/*
 * Holds one pick result: the instance that was hit, the point hit and its distance from the ray.
 */
using Tekla.Common.Geometry;

namespace Brimeto.Technology.TrimBim.Unity
{
    public class RaycastHit
    {
        public int InstanceID;
        public Triangle3 Triangle;
        public Vector3 HitPoint;

        public double Distance;
        public RaycastHit(int id, double distance)
        {
            InstanceID = id;
            Distance = distance;
        }
    };
}
