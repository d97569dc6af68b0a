/// <summary>
/// Holds the dither shader keyword name as a string constant.
/// </summary>
public static class ProjectObjectRendering
{
    public const string DitherKeyword = "_DITHER";
}
