/// <summary>
/// Typed view over the shared selection restricted to SelectionSet items.
/// </summary>
public class SelectionSetSelection : TypedSelection<SelectionSet>, ISelectionSetSelection
{
	public SelectionSetSelection(ISelection selection)
		: base(selection) {}
}
