/// <summary>
/// Passes the shared selection to TypedSelection, typed to Importable items.
/// </summary>
public class ImportableSelection : TypedSelection<Importable>, IImportableSelection
{
  public ImportableSelection(ISelection selection) : base(selection) { }
}
