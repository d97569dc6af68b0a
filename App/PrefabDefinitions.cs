/*
 * Keeps the list of prefab definitions and a GUID index in step by hooking the list's add and
 * remove events, so adding to or removing from Prefabs updates lookup by GUID.
 */
using System.Collections.Generic;

public class PrefabDefinitions : IPrefabDefinitions
{
    public EventfulList<PrefabDefinition> Prefabs { get; } = new EventfulList<PrefabDefinition>();

    private readonly Dictionary<string, PrefabDefinition> GuidToDefinition = new Dictionary<string, PrefabDefinition>();

    public PrefabDefinitions()
    {
        Prefabs.AddEvents(OnPrefabAdded, remove => { GuidToDefinition.Remove(remove.Guid); });
    }

    private void OnPrefabAdded(PrefabDefinition add)
    {
        // A duplicate GUID is logged as an error but not rejected; the newer definition then
        // replaces the older one in the index while both stay in the list.
        if (GuidToDefinition.TryGetValue(add.Guid, out PrefabDefinition old) == true)
        {
            Log.Error(
                $"Multiple prefab definitions have been registered with the same GUID:" +
                $"\n- GUID: {add.Guid}" +
                $"\n- Old Prefab: {old.Name}" +
                $"\n- New Prefab: {add.Name}");
        }

        GuidToDefinition[add.Guid] = add;
    }

    public bool TryGetDefinition(string guid, out PrefabDefinition definition)
    {
        return GuidToDefinition.TryGetValue(guid, out definition);
    }
}
