/// <summary>
/// How much of a visibility set is drawn, in steps of a tenth (see
/// VisibilitySetQualityExtensions): Full draws everything.
/// </summary>
public enum VisibilitySetQuality
{
    LowRendering = 7,
    MedRendering = 8,
    HighRendering = 9,
    Full = 10
}
