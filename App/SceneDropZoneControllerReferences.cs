/*
 * Bundles the scene drop zone and the scene raycaster passed to its constructor into one holder
 * with read-only fields.
 */
using VALVIDEX.Placement;
using UnityEngine;
using UnityEngine.EventSystems;
using WinDocky;

public class SceneDropZoneControllerReferences
{
    public readonly ISceneDropZone DropZone;
    public readonly ISceneRaycaster SceneRaycaster;

    public SceneDropZoneControllerReferences(ISceneDropZone dropZone, ISceneRaycaster sceneRaycaster)
    {
        DropZone = dropZone;
        SceneRaycaster = sceneRaycaster;
    }
}
