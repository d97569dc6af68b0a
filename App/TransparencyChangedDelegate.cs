/// <summary>
/// Callback that reports a project object's alpha change, giving the previous and new values.
/// </summary>
public delegate void TransparencyChangedDelegate(IProjectObject projectObject, float prevAlpha, float newAlpha);
