/// <summary>
/// Wraps a selection as a ground-anchor TypedSelection and adds no members of its own.
/// </summary>
public class GroundAnchorSelection : TypedSelection<IArGroundAnchor>, IGroundAnchorSelection
{
    public GroundAnchorSelection(ISelection selection) : base(selection) { }
}
