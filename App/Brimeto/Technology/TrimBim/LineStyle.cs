namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// How the lines of a material are drawn.
    /// </summary>
    public enum LineStyle : byte
    {
        Solid = 0
    }
}
