/*
 * Pushes the project's imagery and base map opacities into GisShaderGlobals: the constructor
 * subscribes to the data controller's creation and opacity-change events, and Dispose removes the
 * same three handlers.
 */
using System;

/// <summary>
/// Applies the project's imagery and base map opacities to the GIS map shaders, as loaded and
/// whenever they change.
/// </summary>
public class GisVisibilityController : IGisVisibilityController, IDisposable
{
    public readonly IGisDataController DataController;

    public GisVisibilityController(IGisDataController dataController)
    {
        DataController = dataController;
        DataController.OnDataCreated += OnDataCreated;
        DataController.OnGlobalImageryOpacityChanged += SetGlobalAlpha;
        DataController.OnBaseMapOpacityChanged += SetBaseAlpha;

        // Data created before this object existed raised no event for it, so it is applied here at
        // once.
        if (DataController.ProjectGisData != null)
            OnDataCreated(DataController.ProjectGisData);
    }

    public void Dispose()
    {
        // Each removal matches a constructor subscription; without it the handlers keep writing
        // shader globals after disposal.
        DataController.OnDataCreated -= OnDataCreated;
        DataController.OnGlobalImageryOpacityChanged -= SetGlobalAlpha;
        DataController.OnBaseMapOpacityChanged -= SetBaseAlpha;
    }

    private void OnDataCreated(ProjectGisData data)
    {
        SetGlobalAlpha(data.GlobalImageryOpacity);
        SetBaseAlpha(data.BaseMapOpacity);
    }

    public void SetGlobalAlpha(float alpha) => GisShaderGlobals.GlobalAlpha = alpha;

    public void SetBaseAlpha(float alpha) => GisShaderGlobals.BaseAlpha = alpha;
}
