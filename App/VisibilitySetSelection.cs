/// <summary>
/// Typed view over the shared selection restricted to VisibilitySet items.
/// </summary>
public class VisibilitySetSelection : TypedSelection<VisibilitySet>, IVisibilitySetSelection
{
	public VisibilitySetSelection(ISelection selection)
		: base(selection)
	{
	}
}
