/// <summary>
/// Passes the shared selection to TypedSelection, typed to AnnotationPC items.
/// </summary>
public class AnnotationSelection : TypedSelection<AnnotationPC>, IAnnotationSelection
{
  public AnnotationSelection(ISelection selection) : base(selection) { }
}
