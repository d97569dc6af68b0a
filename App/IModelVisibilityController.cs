/// <summary>
/// Access to global transparency setters.
/// </summary>
public interface IModelVisibilityController
{
    event TransparencyChangedDelegate OnTransparencyChanged;

    /// <summary>
    /// Sets one transparency for all models, while the methods below get, set and refresh it for a
    /// single project object.
    /// </summary>
    void SetAllModelTransparency(float transparencyValue);
    void SetProjectObjectModelTransparency(IProjectObject projectObject, float transparencyValue);
    float GetProjectObjectModelTransparency(IProjectObject projectObject);
    void RefreshProjectObjectTransparency(IProjectObject projectObject);
    /// <summary>
    /// Try-style call: forcer identifies who applies the force, and the result reports whether it
    /// took effect.
    /// </summary>
    bool TryForceProjectObjectTransparency(IProjectObject projectObject, object forcer, bool isTransparent);
}
