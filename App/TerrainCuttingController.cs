/*
 * Fills the terrain-cutting set from loaded project objects, adding each loaded object whose data
 * is flagged IsTerrainCutting. Removal is left to the set, which drops objects when they are
 * destroyed.
 */
using System;

public class TerrainCuttingController : IDisposable
{
    public readonly ITerrainCutting TerrainCutting;
    public readonly IProjectObjectController ProjectObjectController;

    public TerrainCuttingController(ITerrainCutting terrainCutting, IProjectObjectController projectObjectController)
    {
        TerrainCutting = terrainCutting;
        ProjectObjectController = projectObjectController;
        
        ProjectObjectController.OnProjectObjectLoaded += OnProjectObjectLoaded;
    }

    public void Dispose()
    {
        // Unsubscribes so that no more objects are added after disposal.
        ProjectObjectController.OnProjectObjectLoaded -= OnProjectObjectLoaded;
    }

    private void OnProjectObjectLoaded(IProjectObject projectObject)
    {
        if (projectObject.Data.IsTerrainCutting)
        {
            TerrainCutting.Add(projectObject);
        }
    }
}
