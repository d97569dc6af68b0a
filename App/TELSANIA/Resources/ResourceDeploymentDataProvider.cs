/*
 * Drives the inspector panel for one selected programme resource, in both directions. ProvideData
 * picks the resource and binds a ResourceDeploymentData. UpdateView then fills every field from
 * the resource, the active task and the programme dates. Each field edit by the user reaches
 * OnResourceChanged, which copies the resource into a ProgrammeResourceUpdateData and overwrites
 * it with the parsed field values through ApplyTo. It then sends the task assignments and the
 * update to the data controller, or asks whether to remove the resource when its mobilization
 * count is no longer above zero. Fields are written with their handlers unhooked, so values set
 * from code never count as user edits.
 */
using Deets;
using VALVIDEX.Controller;
using VALVIDEX.Placement;
using System;
using System.Collections.Generic;
using UnityEngine;
using TELSANIA.Constants;

namespace TELSANIA.Resources
{
    /// <summary>
    /// Feeds a ProgrammeResource into the panel and writes the user's edits back as controller
    /// updates, in the context of whichever task is active.
    /// </summary>
    public class ResourceDeploymentDataProvider : IInspectorDataProvider
    {

        public readonly IActiveTask ActiveTask;
        public readonly IResourceTaskAssignments Assignments;
        public readonly IProgrammeDataEventController EventController;
        public readonly IProgrammeDataController DataController;
        public readonly IResourceProjectObjectController ObjectController;
        public readonly IShapeDataController ShapeDataController;
        public readonly ISelection Selection;

        /// <summary>
        /// Both stay null until ProvideData finds a resource among the targets; every content and
        /// apply method below reads them without a null check.
        /// </summary>
        private ProgrammeResource _resource;
        private ResourceDeploymentData _data;
        private ProgrammeTask CurrentTask => ActiveTask.Value;
        /// <summary>
        /// With no active task, the task dates fall back to the programme's start and finish.
        /// </summary>
        private WrappedDateTime TaskStartDate => CurrentTask?.StartDateTime ?? ProgrammeStartDate;
        private WrappedDateTime TaskFinishDate => CurrentTask?.FinishDateTime ?? ProgrammeFinishDate;
        private WrappedDateTime ProgrammeStartDate => EventController.CurrentProgramme.StartDateTime;
        private WrappedDateTime ProgrammeFinishDate => EventController.CurrentProgramme.FinishDateTime;
        public Feature Feature => Features.Resources;
        /// <summary>
        /// Filled in step with CurrentTaskShapes by SetWorkzonesContent: entry i is the GUID of
        /// shape i and also of option i in the work zone dropdown.
        /// </summary>
        private readonly List<string> ZoneGuids = new List<string>();
        /// <summary>
        /// ApplyTo(layout) reads this list by dropdown index, so it must come from the same
        /// SetWorkzonesContent call that built the dropdown.
        /// </summary>
        private readonly List<IShapeData> CurrentTaskShapes = new List<IShapeData>();
        public ResourceDeploymentDataProvider(IActiveTask activeTask, 
            IResourceTaskAssignments assignments,
            IProgrammeDataEventController eventController,
            IProgrammeDataController dataController,
            IResourceProjectObjectController resourceController,
            IShapeDataController shapeDataController,
            ISelection selection)
        {
            ActiveTask = activeTask;
            EventController = eventController;
            Assignments = assignments;
            DataController = dataController;
            ObjectController = resourceController;
            ShapeDataController = shapeDataController;
            Selection = selection;
        }

        /// <summary>
        /// Clears the old binding and removes both handlers before anything else, so a provider
        /// reused for a new selection never keeps the previous resource or subscribes twice. When
        /// no ProgrammeResource proxy is found, it returns with nothing bound.
        /// </summary>
        public void ProvideData(InspectorData data)
        {
            _resource = null;
            _data = null;
            ActiveTask.OnValueChanged -= UpdateView;
            EventController.OnResourceUpdated -= OnResourceUpdated;
            if (!data.Targets.TryGetOneProxy<ProgrammeResource>(out var resource)) return;
            _resource = resource;
            _data = data.GetOrCreate<ResourceDeploymentData>().Value;
            UpdateView();
            ActiveTask.OnValueChanged += UpdateView;
            EventController.OnResourceUpdated += OnResourceUpdated;
        }

        public void OnResourceUpdated(ProgrammeResource resource)
        {
            // The reference comparison ignores updates for resources other than the one shown.
            if (resource != _resource) return;
            UpdateView();
        }

        /// <summary>
        /// SetWorkzonesContent rebuilds the shape and GUID lists that later edits index into.
        /// </summary>
        private void UpdateView()
        {
            SetAllocationContent(_resource);
            SetDatesContent(_resource);
            SetWorkzonesContent(_resource);
            SetLayoutContent(_resource);
        }

        private void SetAllocationContent(ProgrammeResource resource)
        {
            // Shows the amount for the active task, which may be null, next to the resource's
            // overall mobilization count.
            var allocation = resource.GetAllocationToTask(CurrentTask);
            // The same pattern recurs throughout: unhook, assign, rehook, so that filling the
            // panel does not fire OnResourceChanged and write the shown values straight back.
            _data.AllocationCount.Text.OnValueChanged -= OnResourceChanged;
            _data.AllocationCount.Text.Value = allocation.ToString();
            _data.AllocationCount.Text.OnValueChanged += OnResourceChanged;

            var resourceAllocation = resource.Allocation;
            _data.MobilizationCount.Text.OnValueChanged -= OnResourceChanged;
            _data.MobilizationCount.Text.Value = resourceAllocation.Count.ToString();
            _data.MobilizationCount.Text.OnValueChanged += OnResourceChanged;

            var unitOfMeasureIndex = UnitsOfMeasure.IndexOf(resourceAllocation.UnitOfMeasure);
            _data.UnitOfMeasure.SelectedIndex.OnValueChanged -= OnResourceChanged;
            _data.UnitOfMeasure.SelectedIndex.Value = unitOfMeasureIndex;
            _data.UnitOfMeasure.SelectedIndex.OnValueChanged += OnResourceChanged;
        }

        private void SetDatesContent(ProgrammeResource resource)
        {
            var dates = resource.Dates;
            _data.Persist.OnValueChanged -= OnResourceChanged;
            _data.Persist.Value = dates.Persist;
            _data.Persist.OnValueChanged += OnResourceChanged;
            // The mob in and mob out pickers are always bounded by the programme range, whatever
            // the date mode.
            _data.MobIn.DateData.StartDate = _data.MobOut.DateData.StartDate = ProgrammeStartDate;
            _data.MobIn.DateData.EndDate = _data.MobOut.DateData.EndDate = ProgrammeFinishDate;
            // Only custom mode shows the stored start and finish; in the other modes SetDateMode
            // overwrites the pickers with derived dates.
            if (dates.Mode == ProgrammeResource.ResourceDateMode.Custom)
            {
                _data.MobIn.DateData.Value.OnValueChanged -= OnResourceChanged;
                _data.MobIn.DateData.Value.Value = dates.Start;
                _data.MobIn.DateData.Value.OnValueChanged += OnResourceChanged;

                _data.MobOut.DateData.Value.OnValueChanged -= OnResourceChanged;
                _data.MobOut.DateData.Value.Value = dates.Finish;
                _data.MobOut.DateData.Value.OnValueChanged += OnResourceChanged;
            }
            SetDateMode(dates.Mode);
        }

        /// <summary>
        /// Runs on a user change of the mob type dropdown. The cast means dropdown option i must be
        /// enum value i.
        /// </summary>
        private void OnMobTypeChangeTo(int value)
        {
            var mode = (ProgrammeResource.ResourceDateMode)value;
            SetDateMode(mode);
            OnResourceChanged();
        }

        /// <summary>
        /// Syncs the dropdown to the mode without re-entering OnMobTypeChangeTo, then fills and
        /// locks the date pickers. For example, Task mode with no active task shows the programme
        /// start and finish, read only.
        /// </summary>
        public void SetDateMode(ProgrammeResource.ResourceDateMode mode)
        {
            _data.MobType.SelectedIndex.OnValueChangedTo -= OnMobTypeChangeTo;
            _data.MobType.SelectedIndex.Value = (int)mode;
            _data.MobType.SelectedIndex.OnValueChangedTo += OnMobTypeChangeTo;

            bool isCustom;
            DateTime startDate = default;
            DateTime finishDate = default;
            switch (mode)
            {
                case ProgrammeResource.ResourceDateMode.Custom:
                    isCustom = true;
                    break;
                case ProgrammeResource.ResourceDateMode.Task:
                    isCustom = false;
                    startDate = TaskStartDate;
                    finishDate = TaskFinishDate;
                    break;
                case ProgrammeResource.ResourceDateMode.Programme:
                    isCustom = false;
                    startDate = ProgrammeStartDate;
                    finishDate = ProgrammeFinishDate;
                    break;
                // An unknown mode is logged and treated like custom: the pickers stay editable and
                // keep their values.
                default:
                    isCustom = true;
                    UtilityLogger.LogUnhandled(mode);
                    break;
            }

            _data.MobIn.DateData.Value.OnValueChanged -= OnResourceChanged;
            _data.MobOut.DateData.Value.OnValueChanged -= OnResourceChanged;

            // Custom leaves the pickers as they are, so user-entered dates survive the switch into
            // custom.
            if (!isCustom)
            {
                _data.MobIn.DateData.Value.Value = startDate;
                _data.MobOut.DateData.Value.Value = finishDate;
            }

            _data.MobIn.DateData.Value.OnValueChanged += OnResourceChanged;
            _data.MobOut.DateData.Value.OnValueChanged += OnResourceChanged;
            _data.MobIn.DataIsInteractable.Value = isCustom;
            _data.MobOut.DataIsInteractable.Value = isCustom;
        }

        /// <summary>
        /// Rebuilds the work zone dropdown and the two parallel lists on each refresh.
        /// </summary>
        private void SetWorkzonesContent(ProgrammeResource resource)
        {
            ZoneGuids.Clear();
            CurrentTaskShapes.Clear();
            _data.WorkZone.Value.SelectedIndex.OnValueChanged -= OnResourceChanged;
            // A resource not assigned to the active task gets an empty, disabled dropdown with
            // index -1. The handler is not rehooked on this path, and both lists are left empty.
            if (!resource.IsInTask(CurrentTask))
            {
                _data.WorkZone.Value = new SearchableDropdownFieldData(-1, null, "Work Zone");
                _data.WorkZone.Value.DataIsInteractable.Value = false;
                return;
            }

            // Every shape becomes an option, not only those linked to the task.
            CurrentTaskShapes.AddRange(ShapeDataController.AllShapes(true));
            var zone = resource.GetCurrentZoneGUIDFromTask(CurrentTask);
            var currentIndex = -1;
            var zoneNames = new List<string>();
            for (var i = 0; i < CurrentTaskShapes.Count; i++)
            {
                var shape = CurrentTaskShapes[i];
                // currentIndex stays -1 when no shape has the stored zone GUID; if several match,
                // the last one wins.
                if (shape.GUID == zone) currentIndex = i;
                zoneNames.Add(shape.Name);
                ZoneGuids.Add(shape.GUID);
            }
            // The field receives a new data object, so the handler is hooked onto the new
            // SelectedIndex; the unhook above acted on the previous one.
            _data.WorkZone.Value = new SearchableDropdownFieldData(currentIndex, zoneNames, "Work Zone");
            _data.WorkZone.Value.SelectedIndex.OnValueChanged += OnResourceChanged;
        }

        /// <summary>
        /// SetLayout runs first so that the interactable flags match the type before the padding
        /// and amount texts are shown.
        /// </summary>
        private void SetLayoutContent(ProgrammeResource resource)
        {
            var layout = resource.Layout;
            SetLayout(layout.LayoutType);
            _data.SidePadding.Text.OnValueChanged -= OnResourceChanged;
            _data.SidePadding.Text.Value = layout.PaddingX.ToString();
            _data.SidePadding.Text.OnValueChanged += OnResourceChanged;
            _data.ForwardPadding.Text.OnValueChanged -= OnResourceChanged;
            _data.ForwardPadding.Text.Value = layout.PaddingZ.ToString();
            _data.ForwardPadding.Text.OnValueChanged += OnResourceChanged;
            _data.Amount.Text.OnValueChanged -= OnResourceChanged;
            _data.Amount.Text.Value = layout.AmountPerInstance.ToString();
            _data.Amount.Text.OnValueChanged += OnResourceChanged;
        }

        /// <summary>
        /// Runs on a user change of the layout dropdown; as with the mob type, option index and
        /// enum value must match.
        /// </summary>
        private void OnLayoutTypeChangedTo(int value)
        {
            var layoutType = (ProgrammeResource.ResourceLayoutType)value;
            SetLayout(layoutType);
            OnResourceChanged();
        }

        /// <summary>
        /// Padding and amount can be edited only for the gridded layout type.
        /// </summary>
        public void SetLayout(ProgrammeResource.ResourceLayoutType value)
        {
            _data.LayoutType.SelectedIndex.OnValueChangedTo -= OnLayoutTypeChangedTo;
            _data.LayoutType.SelectedIndex.Value = (int)value;
            _data.LayoutType.SelectedIndex.OnValueChangedTo += OnLayoutTypeChangedTo;
            // Only the gridded layout unlocks the padding and amount fields.
            var isCustom = value == ProgrammeResource.ResourceLayoutType.Gridded;
            _data.SidePadding.DataIsInteractable.Value = isCustom;
            _data.ForwardPadding.DataIsInteractable.Value = isCustom;
            _data.Amount.DataIsInteractable.Value = isCustom;
        }

        /// <summary>
        /// Applies all panel values to a copy of the resource. If the copy still has a mobilization
        /// count above zero, changes are pushed: the task assignments first, then the resource
        /// itself if it differs. Otherwise a confirmation popup appears. For example, with the
        /// count set to 0 and assignments of 2 to task A, the popup lists "- A: 2"; Remove deletes
        /// the resource, and Cancel re-runs UpdateView, which restores the fields from the
        /// unchanged resource.
        /// </summary>
        private void OnResourceChanged()
        {
            var task = ActiveTask.Value;
            var update = new ProgrammeResourceUpdateData();
            update.CopyFrom(_resource);

            // The pooled list is released on both paths below.
            var taskAssignments = ObjectPool.AcquireList<ResourceTaskAssignment>(0);
            
            var addedNewTaskAssignment = ApplyTo(update, ref taskAssignments, out var removedAssignment);
            if (ShouldStillExist(update))
            {
                if (addedNewTaskAssignment)
                {
                    DataController.TaskAssignResources(task, taskAssignments);
                    // When an assignment was dropped, its scene instance is removed and the
                    // selection cleared.
                    if (removedAssignment != null)
                    {
                        ObjectController.RemoveExistingInstance(removedAssignment.GUID);
                        Selection.Clear();
                    }
                }
                // A changed assignment forces the update even when the copy otherwise equals the
                // stored resource.
                if (addedNewTaskAssignment || !update.Equals(_resource))
                    DataController.UpdateResource(update);
                ObjectPool.Release(taskAssignments);
                return;
            }
            ObjectPool.Release(taskAssignments);
            var resource = _resource;
            var taskAssignmentsWithResource = resource.TaskAssignments;
            var builder = ObjectPool.AcquireStringBuilder();
            if (taskAssignmentsWithResource.Count > 0)
            {
                builder.AppendLine("This resource is currently assigned to:");
                foreach (var assignment in taskAssignmentsWithResource)
                {
                    builder.AppendLine($"- {assignment.Task.Name}: {assignment.Amount}");
                }
            }
            else
            {
                builder.AppendLine("This resource is not currently assigned to any tasks.");
            }
            var inputView = IPopupFactory<IUserInputView>.Create();
            inputView.Title = "Remove Resource?";
            inputView.AddMultiLineTextField(resource.DisplayName).Set(ObjectPool.ReleaseToString(builder));
            inputView.AddButton("Remove", () =>
            {
                Assignments.RemoveResource(resource);
                Selection.Clear();
            });
            inputView.AddCancelButton("Cancel", UpdateView);
        }

        /// <summary>
        /// Reads the count that ApplyTo(allocation) parsed from the mobilization field.
        /// </summary>
        private bool ShouldStillExist(ProgrammeResource resource)
        {
            return resource.Allocation.Count > 0;
        }

        /// <summary>
        /// Applies the assignment first, then dates, allocation and layout onto the same update
        /// copy. Its result reports only whether the task assignments changed.
        /// </summary>
        public bool ApplyTo(ProgrammeResourceUpdateData resource, ref List<ResourceTaskAssignment> assignments, out ResourceTaskAssignment removedAssignment)
        {
            var addedNewTaskAssignment = ApplyTaskAssignmentTo(resource, ref assignments, out removedAssignment);
            ApplyTo(resource.Dates);
            ApplyTo(resource.Allocation);
            ApplyTo(resource.Layout);
            return addedNewTaskAssignment;
        }

        /// <summary>
        /// Returns true whenever the active task's assignment is added, changes amount, is removed
        /// or changes work zone. When the allocation text does not parse, or there is no active
        /// task, it returns false and leaves the list empty.
        /// </summary>
        private bool ApplyTaskAssignmentTo(ProgrammeResourceUpdateData resource, ref List<ResourceTaskAssignment> taskAssignments, out ResourceTaskAssignment removedAssignment)
        {
            var addedNewTaskAssignment = false;
            removedAssignment = null;
            if (!_data.AllocationCount.Text.Value.TryGetValue(out var allocationStr)
                || !float.TryParse(allocationStr, out var allocation))
                return addedNewTaskAssignment;
            if (CurrentTask is not { } task)
                return addedNewTaskAssignment;
            // The outgoing list starts as the task's current assignments and is then edited to
            // match the panel.
            taskAssignments.AddRange(task.ResourceAssignments);
            var taskAssignment = task.GetResourceAssignment(resource);
            var resourceTaskAssignment = resource.GetTaskAssignment(task);
            // Allocation "3" with no existing assignment creates one with Amount 3 in both lists;
            // "0" or a negative value removes an existing one; an unchanged amount changes nothing
            // here.
            if (allocation > 0)
            {
                if (resourceTaskAssignment == null)
                {
                    resourceTaskAssignment = new ResourceTaskAssignment(task, resource, Guid.NewGuid().ToString())
                    {
                        Amount = allocation,
                    };
                    resource.TaskAssignments.Add(resourceTaskAssignment);
                    taskAssignments.Add(resourceTaskAssignment);
                    addedNewTaskAssignment = true;
                }
                else if (resourceTaskAssignment.Amount != allocation)
                {
                    taskAssignment.Amount = allocation;
                    resourceTaskAssignment.Amount = allocation;
                    addedNewTaskAssignment = true;
                }
            }
            else if (resourceTaskAssignment != null)
            {
                resource.TaskAssignments.Remove(resourceTaskAssignment);
                taskAssignments.Remove(taskAssignment);
                removedAssignment = resourceTaskAssignment;
                addedNewTaskAssignment = true;
            }
            // The zone GUID comes from the dropdown index through ZoneGuids, and a different zone
            // alone is enough to report a change.
            if (taskAssignment != null)
            {
                ZoneGuids.TryGet(_data.WorkZone.Value.SelectedIndex.Value, out var zoneGuid);
                addedNewTaskAssignment |= taskAssignment.WorkZoneGUID != zoneGuid;
                taskAssignment.WorkZoneGUID = zoneGuid;
            }

            return addedNewTaskAssignment;
        }

        private void ApplyTo(ProgrammeResource.ResourceDates dates)
        {
            // The dropdown index is cast directly, so its option order must match
            // ResourceDateMode.
            dates.Mode = (ProgrammeResource.ResourceDateMode)_data.MobType.SelectedIndex.Value;
            dates.Persist = _data.Persist.Value.Value;
            dates.Start = _data.MobIn.DateData.Value.Value;
            dates.Finish = _data.MobOut.DateData.Value.Value;
        }

        /// <summary>
        /// A count that does not parse keeps the value copied from the resource. A unit index
        /// outside the options falls back to "units".
        /// </summary>
        private void ApplyTo(ProgrammeResource.ResourceAllocation allocation)
        {
            if (_data.MobilizationCount.Text.Value.TryGetValue(out var mobFreqStr)
                && float.TryParse(mobFreqStr, out var mobFreq))
            {
                allocation.Count = mobFreq;
            }
            var option = _data.UnitOfMeasure.SelectedIndex.Value;
            if (!UnitsOfMeasure.Options.TryGet(option, out var unitOfMeasure))
                unitOfMeasure = "units";
            allocation.UnitOfMeasure = unitOfMeasure;
        }

        private void ApplyTo(ProgrammeResource.ResourceLayout layout)
        {
            // Index -1, meaning no zone, yields a null zone, which is not a path.
            var index = _data.WorkZone.Value.SelectedIndex.Value;
            var currentZone = index >= 0 ? CurrentTaskShapes[index] : null;
            var isPath = currentZone is PathData;
            // A stored traverse layout whose zone is not a path becomes gridded. Note the test
            // reads the old layout type, not the dropdown value.
            layout.LayoutType = (layout.LayoutType == ProgrammeResource.ResourceLayoutType.Traverse) & !isPath
                ? (ProgrammeResource.ResourceLayoutType.Gridded)
                : (ProgrammeResource.ResourceLayoutType)_data.LayoutType.SelectedIndex.Value;

            // Each of the three values is only overwritten when its text parses; otherwise the
            // copied value stays.
            if (_data.SidePadding.Text.Value.TryGetValue(out var padXStr) &&
                float.TryParse(padXStr, out var padX))
            {
                layout.PaddingX = padX;
            }
            if (_data.ForwardPadding.Text.Value.TryGetValue(out var padZStr) &&
                float.TryParse(padZStr, out var padZ))
            {
                layout.PaddingZ = padZ;
            }
            if (_data.Amount.Text.Value.TryGetValue(out var amountStr) &&
                float.TryParse(amountStr, out var amount))
            {
                layout.AmountPerInstance = amount;
            }
        }

       
    }
}
