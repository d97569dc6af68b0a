// Stand-in for Tekla.Common.Geometry.Shapes.SweptDiskSolid: a disk of the given radius swept
// along a wire (a bar or pipe).
using Tekla.Common.Geometry.Topology;

namespace Tekla.Common.Geometry.Shapes
{
    public class SweptDiskSolid
    {
        public SweptDiskSolid(Wire wire, double radius)
        {
            Wire = wire;
            Radius = radius;
        }

        public Wire Wire { get; }

        public double Radius { get; }
    }
}
