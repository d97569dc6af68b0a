/// <summary>
/// Names the object guids that must still exist for this to apply.
/// </summary>
public interface IHasDependencies
{
    string[] DependencyGuids { get; }
}
