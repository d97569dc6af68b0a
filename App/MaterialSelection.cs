/// <summary>
/// Passes the shared selection to TypedSelection, typed to MaterialData items.
/// </summary>
public class MaterialSelection : TypedSelection<MaterialData>, IMaterialSelection
{
    public MaterialSelection(ISelection selection) : base(selection) { }
}
