/// <summary>
/// Marks the panel shown while the project menu loads.
/// </summary>
public interface IProjectMenuLoadingPanel : IComponent
{
}
