// Stand-in for the edge base of Tekla.Common.Geometry.Topology: one piece of a wire.
namespace Tekla.Common.Geometry.Topology
{
    public abstract class Edge
    {
    }
}
