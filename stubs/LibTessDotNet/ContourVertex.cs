// Stand-in for LibTessDotNet.ContourVertex (the fork's form): a position and the caller's integer
// data for it, which comes back unchanged on the output vertices.
namespace LibTessDotNet
{
    public struct ContourVertex
    {
        public Vec3 Position;
        public int Data;

        public override string ToString() => $"{Position}, {Data}";
    }
}
