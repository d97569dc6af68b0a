// Stand-in for the fork's LibTessDotNet combine callback: asked for the data of a vertex that the
// tessellator creates where edges cross, given the data and weights of the vertices it blends,
// and the user context passed to TessellateExt.
namespace LibTessDotNet
{
    public delegate int CombineCallback(Vec3 position, int[] data, float[] weights, object userContext);
}
