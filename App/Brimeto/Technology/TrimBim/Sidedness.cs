namespace Brimeto.Technology.TrimBim
{
    /// <summary>
    /// Whether the back faces of a material are drawn.
    /// </summary>
    public enum Sidedness : byte
    {
        SingleSided = 0,
        DoubleSided = 1,
        DualSided = DoubleSided
    }
}
