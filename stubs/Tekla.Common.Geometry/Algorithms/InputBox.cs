// Stand-in for Tekla.Common.Geometry.Algorithms.InputBox: one item for the box tree, a box and
// the caller's id for it.
namespace Tekla.Common.Geometry.Algorithms
{
    public struct InputBox
    {
        public Aabb Aabb;

        public int Data;
    }
}
