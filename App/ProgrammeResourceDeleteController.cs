/*
 * Removes a programme resource either from its assignment on the active task or from the whole
 * project, as chosen in the dialog. ConfigureDialog uses only the first filtered resource and
 * offers a task toggle when that resource has an assignment with a task for the active task, plus
 * a project toggle. The button callback does all the removal, because OnDelete is empty. After
 * removal it resets the keyframe modification count and clears the programme resource selection.
 */
using VALVIDEX.Controller;
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;
using UnityEngine.UI;
using TELSANIA.Resources;
using Zenject;

public class ProgrammeResourceDeleteController : DeleteHandler<ProgrammeResource>, IProgrammeResourceDeleteController
{
    private readonly IResourceTaskAssignments ResourceTaskAssignments;
    private readonly IActiveTask ActiveTask;
    private readonly IResourceKeyframeEditor ResourceKeyframeEditor;
    private readonly IProgrammeResourceSelection ProgrammeResourceSelection;

    public override DeletePriority Priority => DeletePriority.Resources;
    public override Feature Feature => Features.Resources;
    protected override string DeleteVerb => "Remove";

    public ProgrammeResourceDeleteController(IDeleteManager deleteManager, IProgrammeResourceSelection programmeResourceSelection, IResourceTaskAssignments resourceTaskAssignments, IActiveTask activeTask, IResourceKeyframeEditor resourceKeyframeEditor) : base(deleteManager, programmeResourceSelection)
    {
        ProgrammeResourceSelection = programmeResourceSelection;
        ResourceTaskAssignments = resourceTaskAssignments;
        ActiveTask = activeTask;
        ResourceKeyframeEditor = resourceKeyframeEditor;
    }

    protected override void ConfigureDialog(IUserInputView dialog, IEnumerable<ProgrammeResource> programmeResources, Reference<bool> didDelete)
    {
        // Only the first resource is used even when several are selected; the base flow shows the
        // dialog only when at least one item passed filtering.
        programmeResources.ToList().TryGetFirst(out var resource);

        var assignment = resource.GetTaskAssignment(ActiveTask.Value);
        var task = assignment?.Task;
        dialog.Title = $"{DeleteVerb} {resource.Name}";

        // When the dialog is a Unity component, a ToggleGroup is added to its GameObject so the
        // toggles act as exclusive choices; otherwise each toggle's Group is null.
        var toggleGroup = dialog is Component component ? component.gameObject.AddComponent<ToggleGroup>() : null;

        IToggleFieldView assignmentToggle = null;
        if (assignment != null && task != null)
        {
            assignmentToggle = dialog.AddToggleField(DeleteVerb + " from Task: " + task.Name);
            assignmentToggle.Set(true);
            assignmentToggle.Group = toggleGroup;
        }

        var resourceToggle = dialog.AddToggleField($"{DeleteVerb} from Project");
        // The project toggle starts on only when there is no task toggle, so one option is
        // preselected either way.
        resourceToggle.Set(assignmentToggle == null);
        resourceToggle.Group = toggleGroup;

        dialog.AddButton(DeleteVerb, () =>
        {
            // With the task toggle on, only the assignment is removed; if it is off, or no task
            // toggle exists, the resource is removed from the whole project.
            if (assignmentToggle != null && assignmentToggle.MixedValueOrDefault())
            {
                ResourceTaskAssignments.TaskRemoveResource(assignment);
            }
            else
            {
                ResourceTaskAssignments.RemoveResource(resource);
            }

            ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;
            ProgrammeResourceSelection.Base.Clear();
            didDelete.value = true;
            dialog.Hide();
        }, dontHide: true);
        dialog.AddCancelButton();
    }

    /// <summary>
    /// Left empty because the dialog's own button performs the removal.
    /// </summary>
    protected override void OnDelete(IEnumerable<ProgrammeResource> programmeResources)
    {

    }
}
