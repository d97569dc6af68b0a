/*
 * Turns a drop of importable models onto the scene into a model import placed at the point the
 * drop's raycast hit, and reports Import as its feature.
 */
using System.Collections.Generic;
using VALVIDEX.Utility;

public class ProjectObjectSceneDropZoneController : SceneDropZoneController<ImportableModel>
{
    public readonly IModelImportController ImportController;
    
    public override Feature Feature => Features.Import;
    
    public ProjectObjectSceneDropZoneController(SceneDropZoneControllerReferences references, IModelImportController importController)
        : base(references)
    {
        ImportController = importController;
    }
    
    /// <summary>
    /// The dropped items are ignored; ImportSelectedModels imports whatever the shared selection
    /// holds.
    /// </summary>
    protected override bool HandleDrop(IReadOnlyList<ImportableModel> items, VBRaycastHit target)
    {
        ImportController.ImportSelectedModels(target.Point.From());
        // Reports the drop as handled on every call, whatever the selection held.
        return true;
    }
}
