/// <summary>
/// The MaterialData items in the shared selection.
/// </summary>
public interface IMaterialSelection : ITypedSelection<MaterialData>
{
}
