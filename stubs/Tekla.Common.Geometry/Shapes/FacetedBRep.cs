// Stand-in for Tekla.Common.Geometry.Shapes.FacetedBRep: a boundary representation made of planar
// faces. Each outer wire (vertex indices, counter-clockwise seen from outside) is one face; its
// holes are the inner wires stored under the same face index.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Tekla.Common.Geometry.Shapes
{
    public class FacetedBRep
    {
        public FacetedBRep(IEnumerable<Vector3> vertices, int[][] outerWires, IDictionary<int, int[][]> innerWires)
        {
            Vertices = new ReadOnlyCollection<Vector3>(new List<Vector3>(vertices));
            OuterWires = outerWires;
            InnerWires = innerWires ?? new Dictionary<int, int[][]>();
        }

        public ReadOnlyCollection<Vector3> Vertices { get; }

        public int[][] OuterWires { get; }

        public IDictionary<int, int[][]> InnerWires { get; }
    }
}
