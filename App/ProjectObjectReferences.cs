/*
 * Bundles the services a project object uses and toggles its terrain cutting. The change is
 * applied locally at once and persisted through the data controller. On success, an undo event
 * holding the opposite value is registered; on failure the local change is reverted.
 */
using System;
using Zenject;

public class ProjectObjectReferences
{
    public readonly ITerrainCutting TerrainCutting;
    public readonly IProjectObjectDataController ProjectObjectDataController;
    public readonly IUndoRedoEventSourcedController UndoRedo;

    public ProjectObjectReferences(
        ITerrainCutting terrainCutting,
        IProjectObjectDataController projectObjectDataController,
        IUndoRedoEventSourcedController undoRedo)
    {
        TerrainCutting = terrainCutting;
        ProjectObjectDataController = projectObjectDataController;
        UndoRedo = undoRedo;
    }

    public void SetTerrainCutting(IProjectObject projectObject, bool isTerrainCutting)
    {
        // Nothing happens when the object already has the requested state.
        if (TerrainCutting.Contains(projectObject) == isTerrainCutting) return;

        // The group current at call time is captured, so the undo event joins it even if the
        // callback runs later.
        var undoRedoGroup = IUndoRedoGroup.Current;

        TerrainCutting.AddOrRemove(isTerrainCutting, projectObject);

        ProjectObjectDataController.SetTerrainCutting(isTerrainCutting, projectObject.Data,
            result =>
            {
                var undoData = new ProjectObjectTerrainCuttingData(!isTerrainCutting);

                UndoRedo.RegisterEvent(result, undoData, undoRedoGroup);
            },
            () =>
            {
                TerrainCutting.AddOrRemove(!isTerrainCutting, projectObject);
            });
    }
}
