/// <summary>
/// Provides access to the environments for the scene.
/// </summary>
public interface IEnvironments
{
    /// <summary>
    /// The environment currently active in the scene.
    /// </summary>
    UserEnvironment Current { get; }
}
