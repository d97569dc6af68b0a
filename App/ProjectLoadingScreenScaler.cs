/*
 * Forwards the GUI scaling preference to the project loading screen view: the constructor hooks
 * SetScale to the preference, and Dispose detaches it from OnValueChangedTo, so the view stops
 * following later changes.
 */
using System;

#nullable enable

public sealed class ProjectLoadingScreenScaler: IDisposable
{
    private readonly IApplicationPreferences _applicationPreferences;
    
    public ProjectLoadingScreenScaler(IApplicationPreferences applicationPreferences)
    {
        _applicationPreferences = applicationPreferences;
        _applicationPreferences.GUIScaling.InvokeAndRegisterOnValueChangedTo(SetScale);
    }

    public void Dispose()
    {
        _applicationPreferences.GUIScaling.OnValueChangedTo -= SetScale;
    }

    private void SetScale(float scale)
    {
        ProjectLoadingScreenView.SetScale(scale);
    }
}
