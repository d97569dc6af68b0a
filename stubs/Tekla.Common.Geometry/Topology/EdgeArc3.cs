// Stand-in for Tekla.Common.Geometry.Topology.EdgeArc3: a circular-arc wire edge.
namespace Tekla.Common.Geometry.Topology
{
    public class EdgeArc3 : Edge
    {
        public EdgeArc3(Arc3 arc)
        {
            Arc = arc;
        }

        public Arc3 Arc { get; }
    }
}
