/// <summary>
/// The selection for <see cref="ProjectObjectData"/> <see cref="ISelectable"/> objects.
/// </summary>
public class ProjectObjectDataSelection : TypedSelection<ProjectObjectData>, IProjectObjectDataSelection
{
	/// <summary>
	/// Creates a new instance of <see cref="ProjectObjectDataSelection"/>.
	/// </summary>
	public ProjectObjectDataSelection(ISelection selection) : base(selection)
	{
	}
}
