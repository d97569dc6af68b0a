/// <summary>
/// The ImportableModelLorsania items in the shared selection.
/// </summary>
public interface IProjectFileSelection : ITypedSelection<ImportableModelLorsania>
{
}
