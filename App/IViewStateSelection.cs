/// <summary>
/// The ViewState items in the shared selection.
/// </summary>
public interface IViewStateSelection : ITypedSelection<ViewState>
{
}
