// Stand-in for Tekla.Common.Geometry.Segment3: a line segment between two end points.
namespace Tekla.Common.Geometry
{
    public struct Segment3
    {
        public Segment3(Vector3 negativeEnd, Vector3 positiveEnd)
        {
            NegativeEnd = negativeEnd;
            PositiveEnd = positiveEnd;
        }

        public Vector3 NegativeEnd { get; }

        public Vector3 PositiveEnd { get; }
    }
}
