using System;

/// <summary>
/// Access to the visualisation data for a project.
/// </summary>
public interface IBimLinkVisualisations
{
    /// <summary>
    /// Raised with the settings that changed.
    /// </summary>
    event Action<BimLinkVisualisationSetData> OnValueChanged;

    void Set(BimLinkVisualisationSetData settings);
    void Delete(int taskId);

    BimLinkVisualisationSetData Get(string programmeId, int taskId);
    bool TryGet(int taskId, out BimLinkVisualisationSetData data);

    void Clear();

    /// <summary>
    /// Overrides the settings involved without altering the underlying visualisation settings.
    /// </summary>
    void Override(BimLinkVisualisationSetData settings);

    /// <summary>
    /// Restores the current override setting, without changing the underlying visualisation settings.
    /// </summary>
    void Restore(int taskId);
}
