// Stand-in for LibTessDotNet.ElementType: the shape of the output elements.
namespace LibTessDotNet
{
    public enum ElementType
    {
        /// <summary>Polygons of at most polySize corners (the stand-in makes triangles).</summary>
        Polygons,
    }
}
