/// <summary>
/// The VisibilitySet items in the shared selection.
/// </summary>
public interface IVisibilitySetSelection : ITypedSelection<VisibilitySet>
{
}
