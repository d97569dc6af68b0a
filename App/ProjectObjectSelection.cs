/// <summary>
/// The selection for <see cref="IProjectObject"/> <see cref="ISelectable"/> objects.
/// </summary>
public class ProjectObjectSelection : TypedSelection<IProjectObject>, IProjectObjectSelection
{
	/// <summary>
	/// Creates a new instance of <see cref="ProjectObjectSelection"/>.
	/// </summary>
	public ProjectObjectSelection(ISelection selection) : base(selection)
	{
	}
}
