/// <summary>
/// The ArView items in the shared selection.
/// </summary>
public interface IArViewSelection : ITypedSelection<ArView>
{
}
