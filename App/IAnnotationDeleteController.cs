/// <summary>
/// Deletes the selected AnnotationPC items once the user confirms.
/// </summary>
public interface IAnnotationDeleteController : IDeleteHandler<AnnotationPC>
{
}
