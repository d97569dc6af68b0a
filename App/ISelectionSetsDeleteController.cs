/// <summary>
/// Deletes the selected SelectionSet items once the user confirms.
/// </summary>
public interface ISelectionSetsDeleteController : IDeleteHandler<SelectionSet>
{
}
