// Stand-in for Tekla.Common.Geometry.Transform3ExtensionMethods: point transformation as a static
// (extension) call.
namespace Tekla.Common.Geometry
{
    public static class Transform3ExtensionMethods
    {
        public static Vector3 Transform(this AffineTransform3 transform, Vector3 point) => transform.Transform(point);
    }
}
