/// <summary>
/// Settings applied to every material of the scene.
/// </summary>
public class GlobalMaterialSettingsData
{
    /// <summary>
    /// Draws BIM materials on both faces.
    /// </summary>
    public bool useTwoSidedBimMaterials;

    /// <summary>
    /// A copy to change and hand back through SetSettings.
    /// </summary>
    public GlobalMaterialSettingsData Clone() => (GlobalMaterialSettingsData)MemberwiseClone();
}
