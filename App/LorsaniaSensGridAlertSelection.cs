/// <summary>
/// Narrows the shared selection to alert items through TypedSelection.
/// </summary>
public class LorsaniaSensGridAlertSelection : TypedSelection<LorsaniaSensGridAlert>, ILorsaniaSensGridAlertSelection
{
    public LorsaniaSensGridAlertSelection(ISelection selection) : base(selection)
    {
    }
}
