/// <summary>
/// Global prefs for annotations.
/// </summary>
public interface IAnnotationParameters
{
    /// <summary>
    /// Shared visibility switch for all annotations.
    /// </summary>
    EventfulValue<bool> AnnotationsVisible { get; }
}
