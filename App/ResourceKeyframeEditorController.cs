/*
 * Drives the resource keyframe editor. It builds the editor's target from the selected resource
 * instances, keeps the selected and existing-keyframe flags current, and carries out apply, revert
 * and delete requests. Selection, timeline and programme events only queue UpdateState through
 * DelayCall.AddUnique, which first rebuilds the target and then reads it back for the flags.
 * Before the current time moves or the target is replaced, pending edits to the outgoing target
 * are offered in a popup to apply or revert. Applying writes keyframes through the programme data
 * controller inside an undo group and may add keyframes to parent resources.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using TELSANIA.Resources;

public class ResourceKeyframeEditorController : IDisposable
{
    public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
    public readonly IDistributableObjects DistributableObjects;
    public readonly IProgrammeDataController ProgrammeDataController;
    public readonly IProgrammeDataEventController ProgrammeDataEventController;
    public readonly IResourceInstanceSelection InstanceSelection;
    public readonly IResourceKeyframeSelection KeyframeSelection;
    public readonly IProjectTimeline ProjectTimeline;

    IResourceKeyframeTargetInfo KeyframeTarget => ResourceKeyframeEditor.Target.Value;


    public ResourceKeyframeEditorController
    (
        IResourceKeyframeEditor resourceKeyframeEditor,
        IDistributableObjects distributableObjects,
        IProgrammeDataController programmeDataController,
        IProgrammeDataEventController programmeDataEventController,
        IResourceInstanceSelection instanceSelection,
        IResourceKeyframeSelection keyframeSelection,
        IProjectTimeline projectTimeline
    )
    {
        ResourceKeyframeEditor = resourceKeyframeEditor;
        DistributableObjects = distributableObjects;
        ProgrammeDataController = programmeDataController;
        ProgrammeDataEventController = programmeDataEventController;
        InstanceSelection = instanceSelection;
        KeyframeSelection = keyframeSelection;
        ProjectTimeline = projectTimeline;

        ResourceKeyframeEditor.OnApply += Apply;
        ResourceKeyframeEditor.OnApplyTo += Apply;
        ResourceKeyframeEditor.OnRevert += Revert;
        ResourceKeyframeEditor.OnDelete += AskToDelete;

        // The handler gets both old and new values, but only the old one is offered, since the
        // pending edits belong to the outgoing target.
        ResourceKeyframeEditor.Target.OnValueChangedFromTo += AskToApplyModifiedKeyframe;

        ProgrammeDataEventController.OnTaskAssignedResources += OnTaskAssignedResources;
        ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += OnTaskResourceAssignedKeyFrames;

        InstanceSelection.OnCollectionModified += DelayedUpdateState;
        KeyframeSelection.OnCollectionModified += DelayedUpdateState;

        // Hooked to the changing event so the prompt sees the target as it stood before the move;
        // the changed event then rebuilds the target for the new date.
        ProjectTimeline.CurrentDateTime.OnValueChanging += BeforeCurrentTimeChanged;
        ProjectTimeline.CurrentDateTime.OnValueChanged += DelayedUpdateState;
    }

    public void Dispose()
    {
        ResourceKeyframeEditor.OnApply -= Apply;
        ResourceKeyframeEditor.OnApplyTo -= Apply;
        ResourceKeyframeEditor.OnRevert -= Revert;
        ResourceKeyframeEditor.OnDelete -= AskToDelete;

        ResourceKeyframeEditor.Target.OnValueChangedFromTo -= AskToApplyModifiedKeyframe;

        ProgrammeDataEventController.OnTaskAssignedResources -= OnTaskAssignedResources;
        ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= OnTaskResourceAssignedKeyFrames;

        InstanceSelection.OnCollectionModified -= DelayedUpdateState;
        KeyframeSelection.OnCollectionModified -= DelayedUpdateState;

        ProjectTimeline.CurrentDateTime.OnValueChanging -= BeforeCurrentTimeChanged;
        ProjectTimeline.CurrentDateTime.OnValueChanged -= DelayedUpdateState;

        // Drops any queued refresh, so UpdateState does not run after disposal.
        DelayCall.UniqueCalls.Remove(UpdateState);
    }


    void DelayedUpdateState() => DelayCall.AddUnique(UpdateState);

    /// <summary>
    /// Order matters: UpdateKeyframeState reads the target that GatherSelectedResourceInfo has just
    /// set.
    /// </summary>
    private void UpdateState()
    {
        GatherSelectedResourceInfo();
        UpdateKeyframeState();
    }

    /// <summary>
    /// The ref date is neither read nor altered; the prompt only concerns the current target.
    /// </summary>
    void BeforeCurrentTimeChanged(ref DateTime dateTime) => AskToApplyModifiedKeyframe(KeyframeTarget);


    void GatherSelectedResourceInfo()
    {

        // find a resource instance, then get the distributable object
        ResourceTaskAssignment assignment = null;
        ResourceData template = null;
        List<IDistributableObject> clones = null;

        // The first selected instance that maps to a distributable object picks the assignment,
        // template and clones; the other instances are filtered by that assignment below.
        foreach (var item in InstanceSelection.GetProxyEnumerator())
        {
            if (ObjectDistribution.TryGetDistributableObject(item, out var distributable))
            {
                assignment = item.Assignment;
                template = distributable.ResourceModel.ResourceData;
                DistributableObjects.TryGetClones(assignment, out clones);
                break;
            }
        }

        // Also catches a failed TryGetClones, which leaves clones null, and clears the target so
        // the editor has nothing to edit.
        if (assignment == null || clones.IsNullOrEmpty())
        {
            ResourceKeyframeEditor.Target.Value = null;
            return;
        }

        var distributableItems = new List<IDistributableObject>(InstanceSelection.Count);

        // Example: with instances A1 and A2 of assignment A (found first) and B1 of assignment B
        // selected, the target holds A1 and A2 only.
        foreach (var item in InstanceSelection.GetProxyEnumerator())
        {
            if (item.Assignment != assignment)
                continue;

            if (ObjectDistribution.TryGetDistributableObject(item, out var distributable))
            {
                distributableItems.Add(distributable);
            }
        }

        // The timeline's current date is passed in as the keyframe date of the new target.
        ResourceKeyframeEditor.Target.Value = new ResourceKeyframeEditor.TargetInfo
        (
            ProjectTimeline.CurrentDateTime,
            distributableItems,
            clones,
            assignment,
            template
        );
    }

    void UpdateKeyframeState()
    {
        bool resourceSelected = false;
        bool hasExistingKeyframe = false;

        // With no target both flags end false. resourceSelected turns true on the first selected
        // instance, and the loop stops once any instance already has a keyframe at the target date
        // as trimmed.
        if (ResourceKeyframeEditor.TryGetTarget(out var keyframe))
        {
            foreach (var selected in InstanceSelection.GetProxyEnumerator())
            {
                resourceSelected = true;

                if (selected.HasKeyframeAtTrimmed(keyframe.DateTime))
                {
                    hasExistingKeyframe = true;
                    break;
                }
            }
        }

        ResourceKeyframeEditor.IsResourceSelected.Value = resourceSelected;
        ResourceKeyframeEditor.HasExistingKeyframe.Value = hasExistingKeyframe;
    }


    private void AskToApplyModifiedKeyframe(IResourceKeyframeTargetInfo before, IResourceKeyframeTargetInfo after)
    {
        AskToApplyModifiedKeyframe(before);
    }

    private void AskToApplyModifiedKeyframe(IResourceKeyframeTargetInfo keyframe)
    {
        // No pending edits means nothing to ask.
        if (!ResourceKeyframeEditor.IsKeyframeModified)
            return;

        // Cleared before the assignment check, so the pending count is dropped even when no prompt
        // follows.
        ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;

        ResourceTaskAssignment assignment = keyframe.ResourceAssignment;
        if (!assignment.Task.ResourceAssignments.Contains(assignment))
        {
            // This resource is no longer assigned to the task, 
            // so this modified state is redundant and will get reset 
            return;
        }

        // Captured now, before the time or target moves on, so the apply button writes the state
        // as it was when asked.
        GatherKeyframeDetails(keyframe, out var instanceIndices, out var keyFrameSets);

        var factory = IPopupFactory<IUserInputView>.Create;

        // Without a popup factory the edits are neither applied nor reverted, and the count has
        // already been cleared.
        if (factory == null)
            return;

        var label = ResourceKeyframeEditor.ApplyLabel;

        var input = factory();

        input.Title = label + "?";
        input.AddMultiLineTextField(GetKeyframeLabel(keyframe));

        input.AddButton(label, () => Apply(keyframe, instanceIndices, keyFrameSets));
        // The cancel button reverts, so declining discards the edits instead of leaving them
        // pending.
        input.AddCancelButton("Revert Changes", () => Revert(keyframe));
    }


    void Apply()
    {
        if (ResourceKeyframeEditor.TryGetTarget(out var keyframe))
        {
            Apply(keyframe);
            ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;

            // After applying, the timeline jumps to the keyframe date trimmed by the Trim that
            // GetSmallestTrim picks from all objects' keyframe sets.
            var trim = GetSmallestTrim(keyframe.AllObjects);
            ProjectTimeline.CurrentDateTime.Value = trim.TrimDate(keyframe.DateTime);
        }
    }

    void Apply(IResourceKeyframeTargetInfo target)
    {
        GatherKeyframeDetails(target, out var instanceIndices, out var changeTrackings);
        Apply(target, instanceIndices, changeTrackings);
    }

    void Apply(IResourceKeyframeTargetInfo target, List<int> instanceIndices, List<KeyFrameSet.ChangeTracking> changeTrackings)
    {
        if (target == null)
            return;

        // Assigning the keyframes and adding parent keyframes happen inside one UndoRedoGroup
        // context.
        using (UndoRedoGroup.OpenFirstContext())
        {
            ProgrammeDataController.TaskResourceAssignKeyFrames(target.ResourceAssignment, instanceIndices, changeTrackings);

            // Parent keyframes are added only when some changed keyframe set reports a parent
            // change at the target date.
            if (ResourceKeyframeUtilities.IsParentChange(target.DateTime, changeTrackings))
            {
                ResourceKeyframeUtilities.AddKeyframeToParents(ResourceKeyframeEditor, DistributableObjects, target);
            }
        }
    }

    void GatherKeyframeDetails(IResourceKeyframeTargetInfo keyframe, out List<int> instanceIndices, out List<KeyFrameSet.ChangeTracking> changeTrackings)
    {
        // A null target yields null lists; the Apply overload that receives them returns early on
        // a null target.
        if (keyframe == null)
        {
            instanceIndices = null;
            changeTrackings = null;
            return;
        }

        ResourceKeyFrameObjectInfo.CaptureKeyFrame(keyframe.DateTime, keyframe.AllObjects, out instanceIndices, out changeTrackings);
    }

    /// <summary>
    /// Starts at Day and raises to any larger Trim found; with no keyframe sets at all it stays
    /// at Day.
    /// </summary>
    static DateTimeTrim GetSmallestTrim(List<ResourceKeyFrameObjectInfo> objects)
    {
        var min = DateTimeTrim.Day;
        var hadKeyframe = false;

        foreach (var item in objects)
        {
            var keyframes = item.Object?.Resource?.KeyFrames;

            if (keyframes == null)
                continue;

            hadKeyframe = true;

            // The comparison is by DateTimeTrim's enum order.
            if (min < keyframes.Trim)
                min = keyframes.Trim;
        }

        return hadKeyframe ? min : DateTimeTrim.Day;
    }


    bool AskToDelete()
    {
        // Returns false, with no prompt, when project resources cannot be written; true means a
        // confirmation popup was shown.
        if (!Features.ProjectResources.CanWrite)
            return false;

        var selectedKeyframe = KeyframeSelection.Assignment;

        // Needs a keyframe-type selection with at least one item, on an assignment that still has
        // clones.
        if (selectedKeyframe == null ||
            KeyframeSelection.Type != ResourceKeyframeItemType.Keyframe ||
            KeyframeSelection.Count == 0 ||
            !DistributableObjects.TryGetClones(selectedKeyframe, out var clones))
        {
            return false;
        }

        // The dates are gathered now and captured by the Delete button, so later selection changes
        // do not alter what is removed.
        var dates = new List<DateTime>();
        KeyframeSelection.GatherDates(dates);

        var input = IPopupFactory<IUserInputView>.Create();

        // One date gives "Delete Key Frame" and a label with that date; three dates give "Delete 3
        // Key Frames?" and a label without a date.
        input.Title =
            dates.Count == 1 ? "Delete Key Frame" :
            $"Delete {dates.Count} Key Frames?";

        string label = dates.Count == 1 ?
            GetKeyframeLabel(selectedKeyframe, dates[0]) :
            GetKeyframeLabel(selectedKeyframe);

        input.AddMultiLineTextField(label);

        input.AddButton("Delete", () =>
        {
            ObjectDistribution.RemoveKeyframes(dates, clones, selectedKeyframe, ProgrammeDataController);
            // After removal the pending edit count is cleared and the keyframe selection emptied.
            ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;

            KeyframeSelection.Clear();
        });

        input.AddCancelButton("Cancel", null);

        return true;
    }


    void Revert()
    {
        Revert(KeyframeTarget);
    }

    void Revert(IResourceKeyframeTargetInfo keyframe)
    {
        // With a null target nothing is reverted and the count is left as it is.
        if (keyframe == null)
            return;

        ResourceKeyframeEditor.KeyframeModificationCount.Value = 0;
        // Clones of the target's assignment are reset for the timeline's current date, not for
        // keyframe.DateTime.
        DistributableObjects.RevertClones(ProjectTimeline.CurrentDateTime, keyframe.ResourceAssignment);
    }


    private void OnTaskAssignedResources(ProgrammeTask task, HashSet<ResourceTaskAssignment> set)
    {
        // Refreshes when there is no target, since a new assignment may make one possible, or when
        // the target's own task had its resources changed.
        if (KeyframeTarget?.ResourceAssignment == null || KeyframeTarget.ResourceAssignment.Task == task)
        {
            DelayedUpdateState();
        }
    }

    private void OnTaskResourceAssignedKeyFrames(ProgrammeTask task, ResourceTaskAssignment assignment)
    {
        // Only keyframe changes on the target's own assignment matter; with no target the
        // comparison fails for any non-null assignment.
        if (KeyframeTarget?.ResourceAssignment == assignment)
        {
            DelayedUpdateState();
        }
    }

    static string GetKeyframeLabel(IResourceKeyframeTargetInfo keyframe)
    {
        return GetKeyframeLabel(keyframe.ResourceAssignment, keyframe.DateTime);
    }

    /// <summary>
    /// Example result: "- Resource: Crane", a newline, "- Task: Lift", a newline, then "- Date: "
    /// with the date in DateTime's default format.
    /// </summary>
    static string GetKeyframeLabel(ResourceTaskAssignment assignment, DateTime date)
    {
        return "- Resource: " + assignment.Resource.DisplayName + "\n" +
                "- Task: " + assignment.Task.Name + $"\n- Date: {date}";
    }

    /// <summary>
    /// The same lines without the date, used when several dates are being deleted.
    /// </summary>
    static string GetKeyframeLabel(ResourceTaskAssignment assignment)
    {
        return "- Resource: " + assignment.Resource.DisplayName + "\n" +
                "- Task: " + assignment.Task.Name;
    }
}
