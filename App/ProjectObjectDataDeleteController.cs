/*
 * Removes selected project object data under the BIM feature. Each item is passed, with the
 * undo/redo controller, to the project object controller's RemoveProjectObjectData. Filtering and
 * the dialog are the base ones, shown with the verb "Remove".
 */
using System.Collections.Generic;

public class ProjectObjectDataDeleteController : DeleteHandler<ProjectObjectData>, IProjectObjectDataDeleteController
{
    private readonly IProjectObjectController ProjectObjectController;
    private readonly IUndoRedoEventSourcedController UndoRedo;

    public override DeletePriority Priority => DeletePriority.ProjectObjects;
    public override Feature Feature => Features.BIM;
    protected override string DeleteVerb => "Remove";

    public ProjectObjectDataDeleteController(IDeleteManager deleteManager, IProjectObjectDataSelection projectObjectDataSelection, IProjectObjectController projectObjectController, IUndoRedoEventSourcedController undoRedo) : base(deleteManager, projectObjectDataSelection)
    {
        ProjectObjectController = projectObjectController;
        UndoRedo = undoRedo;
    }

    protected override void OnDelete(IEnumerable<ProjectObjectData> projectObjectDatas)
    {
        // Items are removed one call at a time, and every call gets the same undo/redo controller.
        foreach (var projectObjectData in projectObjectDatas)
        {
            ProjectObjectController.RemoveProjectObjectData(projectObjectData, UndoRedo);
        }
    }
}
