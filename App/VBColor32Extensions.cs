using UnityEngine;

public static class VBColor32Extensions
{
    /// <summary>
    /// The conversion to Color32 clamps each channel to 0-1 and scales it to 0-255.
    /// </summary>
    public static VBColor32 ToVBColor32(this Color color) => ToVBColor32((Color32)color);

    public static VBColor32 ToVBColor32(this Color32 color) => new VBColor32(color.r, color.g, color.b, color.a);

    public static Color ToColor(this VBColor32 color) => ToColor32(color);

    /// <summary>
    /// A null VBColor32 becomes default, which is transparent black.
    /// </summary>
    public static Color32 ToColor32(this VBColor32 color) => color is null ? default : new Color32(color.r, color.g, color.b, color.a);

    /// <summary>
    /// The colour itself, or the fallback when an event carried none.
    /// </summary>
    public static VBColor32 Safe(this VBColor32 color, VBColor32 fallback) => color ?? fallback;
}
