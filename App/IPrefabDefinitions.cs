/// <summary>
/// Exposes a list of prefab definitions plus a try-style lookup by guid string.
/// </summary>
public interface IPrefabDefinitions
{
    EventfulList<PrefabDefinition> Prefabs { get; }


    bool TryGetDefinition(string guid, out PrefabDefinition definition);
}
