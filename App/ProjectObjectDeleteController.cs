/*
 * Removes selected project objects by calling Remove(true) on each one, inside a single undo/redo
 * group context opened for the whole batch.
 */
using System.Collections.Generic;

public class ProjectObjectDeleteController : DeleteHandler<IProjectObject>, IProjectObjectDeleteController
{
    public override DeletePriority Priority => DeletePriority.ProjectObjects;
    public override Feature Feature => Features.BIM;
    protected override string DeleteVerb => "Remove";

    public ProjectObjectDeleteController(IDeleteManager deleteManager, IProjectObjectSelection projectObjectSelection) : base(deleteManager, projectObjectSelection)
    {
    }

    protected override void OnDelete(IEnumerable<IProjectObject> projectObjects)
    {
        // The using declaration keeps the context open until the method ends, so every removal in
        // the loop falls inside it.
        using var _ = UndoRedoGroup.OpenFirstContext();
        foreach (var projectObject in projectObjects)
        {
            projectObject.Remove(true);
        }
    }
}
