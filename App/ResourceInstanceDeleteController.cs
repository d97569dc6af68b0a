/*
 * Removes resource instances at one of three scopes picked in the dialog: only the selected
 * instances, the resource from its task, or the resource from the whole project. ConfigureDialog
 * reads the assignment, resource and task from the first filtered instance and adds a toggle for
 * each scope that applies. The button callback does the removal, because OnDelete is empty. After
 * any removal it resets the keyframe modification count and clears the programme resource
 * selection.
 */
using VALVIDEX.Controller;
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;
using UnityEngine.UI;
using TELSANIA.Resources;
using Zenject;

public class ResourceInstanceDeleteController : DeleteHandler<ResourceInstance>, IResourceInstanceDeleteController
{
    private readonly IProgrammeResourceSelection _programmeResourceSelection;
    private readonly IResourceKeyframeEditor _resourceKeyframeEditor;
    private readonly IResourceTaskAssignments _resourceTaskAssignments;

    public override DeletePriority Priority => DeletePriority.Resources;
    public override Feature Feature => Features.Resources;
    protected override string DeleteVerb => "Remove";

    public ResourceInstanceDeleteController(IDeleteManager deleteManager, IResourceInstanceSelection resourceInstanceSelection, IProgrammeResourceSelection programmeResourceSelection, IResourceTaskAssignments resourceTaskAssignments, IResourceKeyframeEditor resourceKeyframeEditor) : base(deleteManager, resourceInstanceSelection)
    {
        _programmeResourceSelection = programmeResourceSelection;
        _resourceKeyframeEditor = resourceKeyframeEditor;
        _resourceTaskAssignments = resourceTaskAssignments;
    }

    protected override void ConfigureDialog(IUserInputView dialog, IEnumerable<ResourceInstance> resources, Reference<bool> didDelete)
    {
        var resourceInstances = resources.ToList();
        // The assignment, resource and task come from the first instance only; the assignments of
        // the other selected instances are not read.
        resourceInstances.TryGetFirst(out var resourceInstance);

        var assignment = resourceInstance.Assignment;
        var resource = assignment.Resource;
        var task = assignment.Task;
        var allInstances = assignment.Instances.Count;
        var deletingInstances = resourceInstances.Count;
        dialog.Title = $"{DeleteVerb} {resource.Name}";

        var toggleGroup = dialog is Component component ? component.gameObject.AddComponent<ToggleGroup>() : null;

        IToggleFieldView instancesToggle = null;
        // The instance option appears only when the selected count differs from the assignment's
        // instance count; for example, 2 of 5 shows "Remove the 2 selected instances", while 5 of
        // 5 omits it.
        if (deletingInstances != allInstances)
        {
            instancesToggle = dialog.AddToggleField(deletingInstances == 1 ? $"{DeleteVerb} the selected instance" : $"{DeleteVerb} the {deletingInstances} selected instances");
            instancesToggle.Set(true);
            instancesToggle.Group = toggleGroup;
        }

        IToggleFieldView assignmentToggle = null;
        if (assignment != null && task != null)
        {
            assignmentToggle = dialog.AddToggleField(DeleteVerb + " from Task: " + task.Name);
            // The task toggle starts on only when there is no instance toggle, and the project
            // toggle starts on only when there is no task toggle.
            assignmentToggle.Set(instancesToggle == null);
            assignmentToggle.Group = toggleGroup;
        }

        var resourceToggle = dialog.AddToggleField($"{DeleteVerb} from Project");
        resourceToggle.Set(assignmentToggle == null);
        resourceToggle.Group = toggleGroup;

        dialog.AddButton(DeleteVerb, () =>
        {
            // Checks run in the order instances, task, project, so the narrowest checked scope
            // wins and the project removal is the fallback; the instance branch passes the whole
            // current typed selection, not the filtered list.
            if (instancesToggle != null && instancesToggle.MixedValueOrDefault())
            {
                _resourceTaskAssignments.AssignmentRemoveInstances(assignment, TypedSelection);
            }
            else if (assignmentToggle != null && assignmentToggle.MixedValueOrDefault())
            {
                _resourceTaskAssignments.TaskRemoveResource(assignment);
            }
            else
            {
                _resourceTaskAssignments.RemoveResource(resource);
            }

            _resourceKeyframeEditor.KeyframeModificationCount.Value = 0;
            _programmeResourceSelection.Base.Clear();
            didDelete.value = true;
            dialog.Hide();
        }, dontHide: true);
        dialog.AddCancelButton();
    }

    /// <summary>
    /// Left empty because the dialog's button performs the removal.
    /// </summary>
    protected override void OnDelete(IEnumerable<ResourceInstance> resources)
    {
    }
}
