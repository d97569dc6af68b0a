using System;

/// <summary>
/// Creation and deletion of custom material data.
/// </summary>
public interface IMaterialDatasController
{
    /// <summary>
    /// Raised with the material data that was sent for deletion.
    /// </summary>
    event Action<MaterialData> OnSendDelete;
    void Create(MaterialCreateData data);
    void Delete(string materialGuid);
    /// <summary>
    /// Registers the event handlers that apply created and deleted materials.
    /// </summary>
    void RegisterEventCallbacks();
}
