/// <summary>
/// The project objects in the shared selection.
/// </summary>
public interface IProjectObjectSelection : ITypedSelection<IProjectObject>
{
}
