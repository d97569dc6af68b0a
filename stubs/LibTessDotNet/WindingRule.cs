// Stand-in for LibTessDotNet.WindingRule: which regions of the contours count as inside.
namespace LibTessDotNet
{
    public enum WindingRule
    {
        /// <summary>Inside where a point is enclosed by an odd number of contours.</summary>
        EvenOdd,
    }
}
