/// <summary>
/// The LorsaniaSensGridProject items in the shared selection.
/// </summary>
public interface ILorsaniaSensGridProjectSelection : ITypedSelection<LorsaniaSensGridProject>
{
}
