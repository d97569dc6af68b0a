/// <summary>
/// Integer priority constants in ascending order, from Base 0 to Screenshot 7000, spaced 500 apart
/// up to 2000 and 1000 apart after that.
/// </summary>
public static class MaskPriorities
{
    public const int Base = 0;
    public const int Opacity = 500;
    public const int Hierarchy = 1000;
    public const int SceneFilter = 1500;
    public const int Timeline = 2000;
    public const int Selection = 3000;
    public const int WorkPack = 4000;
    public const int Grasshopper = 5000;
    public const int BimLinks = 6000;
    public const int Screenshot = 7000;
}
