// Stand-in for Tekla.Common.Geometry.Transform3Factory: builds 3D transforms from others.
namespace Tekla.Common.Geometry
{
    public static class Transform3Factory
    {
        /// <summary>
        /// The transform that applies <paramref name="first"/> and then <paramref name="second"/>.
        /// </summary>
        public static AffineTransform3 Combine(AffineTransform3 first, AffineTransform3 second) => second.Transform(first);
    }
}
