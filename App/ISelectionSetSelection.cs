/// <summary>
/// The SelectionSet items in the shared selection.
/// </summary>
public interface ISelectionSetSelection : ITypedSelection<SelectionSet>
{
}
