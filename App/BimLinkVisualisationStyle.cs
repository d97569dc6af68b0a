/// <summary>
/// Enumerates visualisation styles and colour modes, each set starting with a None option.
/// </summary>
public enum BimLinkVisualisationStyle
{
    None,
    Move,
    Grow,
    Swipe,
}
public enum BimLinkVisualisationColorMode
{
    None,
    Tint,
    Solid
}
