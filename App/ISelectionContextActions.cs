/// <summary>
/// The actions offered for the current selection.
/// </summary>
public interface ISelectionContextActions : IEventfulHashSet<NamedAction>
{
}
