using System;
using UnityEngine;

/// <summary>
/// What the loading screen shows for one project load: names, status text and progress.
/// </summary>
public class ProjectLoadingScreenData
{
    /// <summary>
    /// Progress shown before any BIM object has loaded (GIS loads first).
    /// </summary>
    const float BimStartProgress = 0.1f;

    public readonly Action OnShown;
    public readonly string TenantName;
    public readonly string ProjectName;

    public EventfulValue<string> Status { get; } = new EventfulValue<string>();
    public EventfulValue<float> Progress { get; } = new EventfulValue<float>();
    public EventfulValue<bool> CanContinue { get; } = new EventfulValue<bool>();

    public event Action OnLoadingComplete;

    /// <param name="onShown">Runs once the screen is fully shown, so loading starts behind it.</param>
    public ProjectLoadingScreenData(Action onShown, string tenantName, string projectName)
    {
        OnShown = onShown;
        TenantName = tenantName;
        ProjectName = projectName;
    }

    public void InvokeOnLoadingComplete() => OnLoadingComplete?.Invoke();

    /// <summary>
    /// Maps loaded/total objects onto the part of the bar after the GIS start.
    /// </summary>
    public static float CalculateBimLoadingProgress(int loadedObjects, int totalObjects)
    {
        if (totalObjects <= 0) return 1f;
        return BimStartProgress + (1f - BimStartProgress) * Mathf.Clamp01((float)loadedObjects / totalObjects);
    }
}
