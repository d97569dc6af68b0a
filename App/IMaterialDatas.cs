/// <summary>
/// Data storage for custom material data for a loaded project.
/// </summary>
public interface IMaterialDatas : IEventfulDictionary<string, MaterialData>
{
    /// <summary>
    /// Indicates whether materials have been defaulted.
    /// </summary>
    bool AreMaterialsInitialised { get; set; }

    /// <summary>
    /// Returns the existing data for the material, or creates and adds it.
    /// </summary>
    MaterialData GetOrCreateData(IMaterialLibrary library, MaterialMetaData material);
    /// <summary>
    /// Removes material data that belongs to the removed object.
    /// </summary>
    void OnProjectObjectRemoved(IProjectObject projectObject);
    void Add(MaterialData data);
}
