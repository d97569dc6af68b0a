/// <summary>
/// A selection view limited to ImportableModelLorsania items.
/// </summary>
public class ProjectFileSelection : TypedSelection<ImportableModelLorsania>, IProjectFileSelection
{
  public ProjectFileSelection(ISelection selection) : base(selection) { }
}
