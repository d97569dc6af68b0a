/// <summary>
/// The AnnotationPC items in the shared selection.
/// </summary>
public interface IAnnotationSelection : ITypedSelection<AnnotationPC>
{
}
