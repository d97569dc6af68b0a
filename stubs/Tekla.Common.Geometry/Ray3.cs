// Stand-in for Tekla.Common.Geometry.Ray3: a half line from an origin along a direction.
namespace Tekla.Common.Geometry
{
    public struct Ray3
    {
        public Ray3(Vector3 origin, UnitVector3 direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Vector3 Origin { get; }

        public UnitVector3 Direction { get; }
    }
}
