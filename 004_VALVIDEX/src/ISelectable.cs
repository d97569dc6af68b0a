/// <summary>
/// Anything the user can pick and that lists by name and kind.
/// </summary>
public interface ISelectable
{
	string SelectableName { get; }
	string SelectableType { get; }
}
