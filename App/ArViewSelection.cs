/// <summary>
/// Passes the shared selection to TypedSelection, typed to ArView items.
/// </summary>
public class ArViewSelection : TypedSelection<ArView>, IArViewSelection
{
  public ArViewSelection(ISelection selection) : base(selection) { }
}
