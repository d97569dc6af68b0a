// Stand-in for Tekla.Common.Geometry.Arc3: a circular arc, the part of a circle from StartAngle
// over DeltaAngle (negative turns clockwise about the circle normal).
namespace Tekla.Common.Geometry
{
    public struct Arc3
    {
        public Arc3(Circle circle, Angle startAngle, Angle deltaAngle)
        {
            Circle = circle;
            StartAngle = startAngle;
            DeltaAngle = deltaAngle;
        }

        public Circle Circle { get; }

        public Angle StartAngle { get; }

        public Angle DeltaAngle { get; }

        public Vector3 EndPoint => GetEdgePoint(DeltaAngle);

        /// <summary>The arc point at the given angle measured from the arc start.</summary>
        public Vector3 GetEdgePoint(Angle angleFromStart) => Circle.GetPointAt(StartAngle + angleFromStart);
    }
}
