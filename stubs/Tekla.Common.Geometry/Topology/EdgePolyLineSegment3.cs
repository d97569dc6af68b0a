// Stand-in for Tekla.Common.Geometry.Topology.EdgePolyLineSegment3: a wire edge running through
// a list of points.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tekla.Common.Geometry.Topology
{
    public class EdgePolyLineSegment3 : Edge
    {
        public EdgePolyLineSegment3(IEnumerable<Vector3> vertices)
        {
            Vertices = new ReadOnlyCollection<Vector3>(new List<Vector3>(vertices));
        }

        public ReadOnlyCollection<Vector3> Vertices { get; }
    }
}
