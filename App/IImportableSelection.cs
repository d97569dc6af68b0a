/// <summary>
/// The Importable items in the shared selection.
/// </summary>
public interface IImportableSelection : ITypedSelection<Importable>
{
}
