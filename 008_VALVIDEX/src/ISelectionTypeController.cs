/// <summary>
/// Tells how a new pick combines with the current selection.
/// </summary>
public enum SelectionType
{
    Set,
    Add,
    AddRange,
    RemoveRange,
    Toggle,
    Remove, Replace, Single, Shift, Unshift, Union, Intersection, Unique, Explicit, Define,
    // The new contents replace the old, as Set.
    New = Set,
}

public interface ISelectionTypeController
{
    bool IsToggle { get; }
    bool IsAdd { get; }
    SelectionType CurrentType { get; }
}
