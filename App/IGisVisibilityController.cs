/// <summary>
/// Access to set the opacity (gis tile map only) of the Gis maps.
/// </summary>
public interface IGisVisibilityController
{
    /// <summary>
    /// The global alpha applies to all GIS maps, while the base alpha applies to the base layer
    /// only.
    /// </summary>
    void SetGlobalAlpha(float alpha);
    void SetBaseAlpha(float alpha);
}
