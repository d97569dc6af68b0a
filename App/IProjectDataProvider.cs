/// <summary>
/// Gives the current project's data.
/// </summary>
public interface IProjectDataProvider
{
    ProjectData Value { get; }
}
