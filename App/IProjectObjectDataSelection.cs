/// <summary>
/// The project object data in the shared selection.
/// </summary>
public interface IProjectObjectDataSelection : ITypedSelection<ProjectObjectData>
{
}
