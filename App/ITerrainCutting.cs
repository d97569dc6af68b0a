/// <summary>
/// Observable set of project objects marked for terrain cutting, with one shared static instance.
/// </summary>
public interface ITerrainCutting : IEventfulHashSet<IProjectObject>
{
    public static ITerrainCutting Instance { get; protected set; }
}
