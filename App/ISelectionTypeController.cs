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
    Remove, Union, Intersection, Unique,
    // The keyframe selection's names of the ranges the Shift key picks.
    Shift = AddRange, Unshift = RemoveRange,
    // The new contents replace the old, as Set.
    New = Set, Replace = Set, Single = Set, Explicit = Set, Define = Set,
}

public interface ISelectionTypeController
{
    bool IsToggle { get; }
    bool IsAdd { get; }
    SelectionType CurrentType { get; }
}
