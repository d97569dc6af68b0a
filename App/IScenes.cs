/// <summary>
/// Holds static scene names, readable anywhere and set by implementing types.
/// </summary>
public interface IScenes
{
    public static string LoginMenu { get; protected set; }
    public static string ProjectMenu { get; protected set; }
    public static string ProjectScene { get; protected set; }
}
