/// <summary>
/// Anything the user can pick and that lists by name and kind.
/// </summary>
public interface ISelectable
{
	string SelectableName { get; }
	string SelectableType { get; }
	/// <summary>
	/// Pickers list lower values first; 0 unless the item sets its own.
	/// </summary>
	int SortOverride => 0;
}
