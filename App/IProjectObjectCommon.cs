/// <summary>
/// Engine-free side of a loaded model: its data, BIM properties and instance linker.
/// </summary>
public interface IProjectObjectCommon
{
    ProjectObjectData Data { get; }
    IBimPropertiesHandlerCommon BimPropertiesHandler { get; }
    IModelLinkerCommon ModelLinker { get; }
}
