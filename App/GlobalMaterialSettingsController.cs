/// <summary>
/// Holds the settings applied to every material and, when they change, applies each material
/// again so its renderers follow them.
/// </summary>
public class GlobalMaterialSettingsController : IGlobalMaterialSettingsController
{
    public readonly IMaterialDatas MaterialDatas;

    public EventfulValue<GlobalMaterialSettingsData> Settings { get; } = new EventfulValue<GlobalMaterialSettingsData>(new GlobalMaterialSettingsData());

    public GlobalMaterialSettingsController(IMaterialDatas materialDatas)
    {
        MaterialDatas = materialDatas;
    }

    public void SetSettings(GlobalMaterialSettingsData data)
    {
        Settings.Value = data;

        foreach (var pair in MaterialDatas)
        {
            pair.Value.OnPropertiesChanged();
        }
    }
}
