/// <summary>
/// Typed view over the shared selection restricted to ViewState items.
/// </summary>
public class ViewStateSelection : TypedSelection<ViewState>, IViewStateSelection
{
	public ViewStateSelection(ISelection selection) : base(selection) {}
}
