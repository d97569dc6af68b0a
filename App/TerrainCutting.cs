/*
 * Set of terrain-cutting objects that registers itself as the shared instance and drops members
 * once they are destroyed.
 */
using System;

public class TerrainCutting : EventfulHashSet<IProjectObject>, ITerrainCutting, IDisposable
{
    public TerrainCutting()
    {
        ITerrainCutting.Instance = this;

        AddEvents(OnAddTerrainCutting, OnRemoveTerrainCutting);
    }

    public void Dispose()
    {
        // Clear runs before RemoveEvents, while the remove callback is still registered.
        Clear();

        RemoveEvents(OnAddTerrainCutting, OnRemoveTerrainCutting);

        ITerrainCutting.Instance = null;
    }

    private void OnAddTerrainCutting(IProjectObject projectObject)
    {
        // Each added object gets an OnDestroyed handler that removes it from the set, and removal
        // detaches that handler again.
        projectObject.OnDestroyed += OnProjectObjectDestroyed;
    }

    private void OnRemoveTerrainCutting(IProjectObject projectObject)
    {
        projectObject.OnDestroyed -= OnProjectObjectDestroyed;
    }

    private void OnProjectObjectDestroyed(IProjectObject projectObject)
    {
        Remove(projectObject);
    }
}
