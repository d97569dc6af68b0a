/*
 * Deletes programme tasks under the edit-task feature. Only tasks whose IsCreatedByLorsaniaBuilder
 * flag is set pass the filter. Each passing task is removed through the programme data controller
 * by its unique id.
 */
using VALVIDEX.Controller;
using System.Collections.Generic;
using Deets;

public class TaskDeleteController : DeleteHandler<ProgrammeTask>, ITaskDeleteController
{
    private readonly IProgrammeDataController _programmeDataController;

    public override DeletePriority Priority => DeletePriority.TaskSelection;
    public override Feature Feature => Features.EditTask;

    public TaskDeleteController(IDeleteManager deleteManager, ISelectableTaskSelection taskSelection, IProgrammeDataController programmeDataController) : base(deleteManager, taskSelection)
    {
        _programmeDataController = programmeDataController;
    }

    public override IEnumerable<ProgrammeTask> FilterDeletableItems(IEnumerable<ProgrammeTask> tasks)
    {
        foreach (var task in tasks)
        {
            // Tasks without the flag are dropped, so a selection made up only of such tasks ends
            // the request without a dialog.
            if (task.IsCreatedByLorsaniaBuilder)
            {
                yield return task;
            }
        }
    }

    protected override void OnDelete(IEnumerable<ProgrammeTask> tasks)
    {
        foreach (var task in tasks)
        {
            // Each removal gets its own remove-data object, built from the task's unique id.
            _programmeDataController.RemoveTask(new ProgrammeTaskRemoveData(task.UniqueId));
        }
    }
}
