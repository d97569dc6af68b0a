// Stand-in for Tekla.Common.Geometry.Quaternion: a rotation quaternion (the parts only name the type).
namespace Tekla.Common.Geometry
{
    public struct Quaternion
    {
        public Quaternion(double x, double y, double z, double w)
        {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        public double X { get; }

        public double Y { get; }

        public double Z { get; }

        public double W { get; }
    }
}
