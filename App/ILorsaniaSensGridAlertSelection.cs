/// <summary>
/// The LorsaniaSensGridAlert items in the shared selection.
/// </summary>
public interface ILorsaniaSensGridAlertSelection : ITypedSelection<LorsaniaSensGridAlert>
{
}
