// Stand-in for LibTessDotNet.Vec3: a contour position in single precision.
namespace LibTessDotNet
{
    public struct Vec3
    {
        public float X;
        public float Y;
        public float Z;

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
