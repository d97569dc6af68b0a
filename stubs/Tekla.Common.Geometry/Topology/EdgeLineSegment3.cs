// Stand-in for Tekla.Common.Geometry.Topology.EdgeLineSegment3: a straight wire edge.
namespace Tekla.Common.Geometry.Topology
{
    public class EdgeLineSegment3 : Edge
    {
        public EdgeLineSegment3(Segment3 segment)
        {
            Segment = segment;
        }

        public Segment3 Segment { get; }
    }
}
