/*
 * Passes the shared selection to TypedSelection, typed to ProjectUserViewItem items.
 */
using Lorsania.Builder;
public class ProjectUserSelection : TypedSelection<ProjectUserViewItem>, IProjectUserSelection
{
  public ProjectUserSelection(ISelection selection) : base(selection) { }
}
