// Stand-in for Tekla.Common.Geometry.Topology.Wire: a chain of edges, each starting where the
// previous one ends.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tekla.Common.Geometry.Topology
{
    public class Wire
    {
        public Wire(IEnumerable<Edge> edges)
        {
            Edges = new ReadOnlyCollection<Edge>(new List<Edge>(edges));
        }

        public ReadOnlyCollection<Edge> Edges { get; }
    }
}
