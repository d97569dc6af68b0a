/// <summary>
/// The IArGroundAnchor items in the shared selection.
/// </summary>
public interface IGroundAnchorSelection : ITypedSelection<IArGroundAnchor>
{
}
