/// <summary>
/// Setup and alteration facility for visualisation data.
/// </summary>
public interface IBimLinkVisualisationController
{
    /// <summary>
    /// Removes visualisation settings.
    /// </summary>
    void Delete(BimLinkVisualisationDeleteData data);
    void Set(BimLinkVisualisationSetData data);
}
