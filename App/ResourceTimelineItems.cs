/*
 * Keeps one timeline row per programme resource in step with the programme's tasks. Each row has a
 * label, a bar spanning the resource's dates, and a map from the resource's task assignments to
 * per-task bars. The nested Controller subscribes to task-list, view-range, programme-edit, theme
 * and selection events. Each handler only queues a deferred pass through DelayCall.AddUnique. The
 * rebuild pass prunes stale bars and assignments, then creates or refreshes rows and bars and
 * publishes its Items dictionary into the owning collection. Dispose must be called to remove
 * every subscription.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;
using TELSANIA.Resources;

public partial class ResourceTimelineItems : EventfulDictionary<ProgrammeResource, ResourceTimelineItem>, IResourceTimelineItems
{
    /// <summary>
    /// Returns the first bar found for any of the task's assignments. The search runs row by row in
    /// Values order. It returns false, with a null bar, when the task has no assignments or none of
    /// them is mapped.
    /// </summary>
    public bool TryGetBar(ProgrammeTask task, out ResourceTimelineBar bar)
    {
        bar = null;

        foreach (var resourceGroup in Values)
        {
            foreach (var assignment in task.ResourceAssignments)
            {
                if (resourceGroup.AssignmentToBar.ContainsKey(assignment))
                {
                    bar = resourceGroup.AssignmentToBar[assignment];
                    return true;
                }
            }
        }
        return false;
    }
    
    #region IResourceTimelineItems

    /// <summary>
    /// The no-op default handlers let the bars invoke these events directly, without a null check.
    /// </summary>
    public event Action<ProgrammeTask, RectTransform, bool> OnShowTaskPopup = (a, b, c) => {};
    public event Action<ProgrammeResource, RectTransform, bool> OnShowResourcePopup = (a, b, c) => {};

    #endregion
    
    public partial class Controller : IDisposable
    {
        public readonly ResourceTimelineItems ResourceTimelineItems;
        public readonly IProgrammeTasks ProgrammeTasks;
        public readonly IProjectTimeline ProjectTimeline;
        public readonly ITimeSpanView TimeSpanView;
        public readonly IActiveTask ActiveTask;
        public readonly ICurrentTasks CurrentTasks;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;
        public readonly IDistributableObjects DistributableObjects;
        public readonly IResourceInstanceSelection InstanceSelection;
        public readonly IResourceKeyframeSelection KeyframeSelection;
        public readonly IResourceKeyframeEditor ResourceKeyframeEditor;
        public readonly IThemeController ThemeController;

        #region Extensions
        private IReadOnlyEventfulList<ProgrammeTask> AllTasks => ProgrammeTasks.AllGanttTasks;
        private DateTimePeriod DateRange => TimeSpanView.ViewBounds.Value;
        #endregion

        #region Fields

        /// <summary>
        /// Items is the controller's working copy of the rows, and it is pushed into
        /// ResourceTimelineItems at the end of each rebuild. TaskBars holds one bar per task. That
        /// same bar object is shared by every resource row the task is assigned to.
        /// </summary>
        private readonly Dictionary<ProgrammeResource, ResourceTimelineItem> Items = new();
        private readonly Dictionary<ProgrammeTask, ResourceTimelineBar> TaskBars = new();

        #endregion

        #region IDispose

        public Controller(
            ResourceTimelineItems resourceTimelineItems,
            IProgrammeTasks programmeTasks,
            IProjectTimeline projectTimeline,
            ITimeSpanView timeSpanView,
            IActiveTask activeTask,
            ICurrentTasks currentTasks,
            IProgrammeDataEventController programmeDataEventController,
            IDistributableObjects distributableObjects,
            IResourceInstanceSelection instanceSelection,
            IResourceKeyframeSelection keyframeSelection,
            IResourceKeyframeEditor resourceKeyframeEditor,
            IThemeController themeController)
        {
            ResourceTimelineItems = resourceTimelineItems;
            ProgrammeTasks = programmeTasks;
            ProjectTimeline = projectTimeline;
            TimeSpanView = timeSpanView;
            ActiveTask = activeTask;
            CurrentTasks = currentTasks;
            ProgrammeDataEventController = programmeDataEventController;
            DistributableObjects = distributableObjects;
            InstanceSelection = instanceSelection;
            KeyframeSelection = keyframeSelection;
            ResourceKeyframeEditor = resourceKeyframeEditor;
            ThemeController = themeController;

            // Even the first build goes through the deferred queue, so rows appear only after the
            // queued call runs.
            RefreshItems();

            AllTasks.OnCollectionModified += RefreshItems;
            // Bar areas are fractions of the visible range, so a change of view bounds only
            // requires recomputing areas, not rebuilding rows.
            TimeSpanView.ViewBounds.OnValueChanged += RefreshAllBars;
            
            ProgrammeDataEventController.OnProgrammeTaskEdited += OnTaskEdited;
            ProgrammeDataEventController.OnProgrammeTaskRenamed += OnTaskEdited;
            ProgrammeDataEventController.OnTaskAssignedResources += OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += OnTaskResourceAssignedKeyFrames;
            ProgrammeDataEventController.OnResourceUpdated += OnResourceUpdated;

            ThemeController.OnSheetChanged += SetAllNonCurrentColour;

            InstanceSelection.OnCollectionModified += RefreshAllLabels;
            KeyframeSelection.OnCollectionModified += RefreshAllLabels;
        }

        public void Dispose()
        {
            AllTasks.OnCollectionModified -= RefreshItems;
            TimeSpanView.ViewBounds.OnValueChanged -= RefreshAllBars;

            ProgrammeDataEventController.OnProgrammeTaskEdited -= OnTaskEdited;
            ProgrammeDataEventController.OnProgrammeTaskRenamed -= OnTaskEdited;
            ProgrammeDataEventController.OnTaskAssignedResources -= OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= OnTaskResourceAssignedKeyFrames;
            ProgrammeDataEventController.OnResourceUpdated -= OnResourceUpdated;

            ThemeController.OnSheetChanged -= SetAllNonCurrentColour;

            InstanceSelection.OnCollectionModified -= RefreshAllLabels;
            KeyframeSelection.OnCollectionModified -= RefreshAllLabels;
        }

        #endregion

        ////////////////////////////////////////////////////////////////
        #region TaskGroups
        
        private void RefreshItems()
        {
            DelayCall.AddUnique(RefreshItemsDelayed);
        }
        
        private void RefreshItemsDelayed()
        {
            // Both pooled sets are released at the end of this method.
            var remove = ObjectPool.AcquireSet<ProgrammeTask>();
            var all = ObjectPool.AcquireSet<ProgrammeTask>();
            
            all.UnionWith(AllTasks);
            // Vanished tasks are collected first and removed afterwards, because removing from
            // TaskBars while enumerating its keys would break the enumeration.
            foreach (var bar in TaskBars.Keys)
            {
                if (all.Contains(bar) == false)
                {
                    remove.Add(bar);
                }
            }

            foreach (var task in remove)
            {
                if (TaskBars.TryGetValue(task, out var bar) == false)
                {
                    continue;
                }
                
                // This pass finds only the assignments the task still lists. Assignments already
                // detached from their task are handled by the orphan check below.
                foreach (var assignment in task.ResourceAssignments)
                {
                    if (Items.TryGetValue(assignment.Resource, out var item))
                    {
                        item.AssignmentToBar.Remove(assignment);
                    }
                }

                TaskBars.Remove(task);
            }
            
            //first pass clears items w/o assignments and assignments without owner
            foreach (var resourceItem in ResourceTimelineItems)
            {
                if (resourceItem.Key.HasTaskAssignments == false)
                {
                    Items.Remove(resourceItem.Key);
                    resourceItem.Value.AssignmentToBar.Clear();
                    continue;
                }

                var removeBars = ObjectPool.AcquireList<ResourceTaskAssignment>();
                foreach (var assignment in resourceItem.Value.AssignmentToBar.Keys)
                {
                    // An assignment that its own task no longer lists is orphaned, and its bar
                    // mapping is removed.
                    if (assignment.Task.ResourceAssignments.Contains(assignment) == false)
                    {
                        removeBars.Add(assignment);
                    }
                }

                // If every mapping is stale, one Clear has the same result as removing the
                // mappings one by one.
                if (resourceItem.Value.AssignmentToBar.Count == removeBars.Count)
                {
                    resourceItem.Value.AssignmentToBar.Clear();
                }
                else
                {
                    foreach (var assignment in removeBars)
                    {
                        resourceItem.Value.AssignmentToBar.Remove(assignment);
                    }
                }

                ObjectPool.Release(removeBars);
            }
            
            // Example: task T is assigned to resources A and B. T gets one bar in TaskBars, and
            // that bar is added under both A's and B's assignments. TryAdd keeps any mapping that
            // already exists.
            foreach (var task in all)
            {
                foreach (var assignment in task.ResourceAssignments)
                {
                    //add resource
                    if (Items.TryGetValue(assignment.Resource, out var item))
                    {
                        RefreshResourceItem(assignment.Resource, item);
                    }
                    else
                    {
                        item = AddResourceItem(assignment.Resource);
                    }

                    if (TaskBars.TryGetValue(assignment.Task, out var bar))
                    {
                        RefreshTaskBar(assignment.Task, bar);
                    }
                    else
                    {
                        bar = AddTaskBar(assignment.Task);
                    }

                    item.AssignmentToBar.TryAdd(assignment, bar);
                }
            }

            // When SetContents returns false, the modification event is raised directly, so
            // listeners still hear about labels and bars refreshed in place.
            if (ResourceTimelineItems.SetContents(Items, false) == false)
            {
                ResourceTimelineItems.InvokeCollectionModified();
            }

            ObjectPool.Release(all);
            ObjectPool.Release(remove);
        }
        
        private ResourceTimelineItem AddResourceItem(ProgrammeResource resource)
        {
            // Clicking or double-clicking the label or the resource bar does the same thing: it
            // selects the resource and focuses its nearest task.
            var label = new ResourceTimelineLabel
            {
                OnClicked = () =>
                {
                    InstanceSelection.SelectResourceAndFocusNearestTask(resource);
                },
                OnDoubleClicked = () =>
                {
                    InstanceSelection.SelectResourceAndFocusNearestTask(resource);
                }
            };

            // Resource bars use one fixed colour for both states and are always marked current.
            // Theme changes do not recolour them, because only TaskBars are touched then.
            var bar = new ResourceTimelineBar
            {
                CurrentColor = ColourHelper.SemiDarkColour,
                NonCurrentColor = ColourHelper.SemiDarkColour,
                IsCurrent = true,
                IsMob = true,
                OnClicked = () => {InstanceSelection.SelectResourceAndFocusNearestTask(resource);},
                OnDoubleClicked = () => {InstanceSelection.SelectResourceAndFocusNearestTask(resource);},
                OnShowPopup = (rect, show) => { ResourceTimelineItems.OnShowResourcePopup(resource, rect, show); }
            };

            var item = new ResourceTimelineItem(label, bar);
            // The row is filled before it is stored, so it never appears in Items without a name
            // or an area.
            RefreshResourceItem(resource, item);
            
            Items.Add(resource, item);
            return item;
        }

        private void RefreshResourceItem(ProgrammeResource resource, ResourceTimelineItem item)
        {
            item.Label.LabelName = resource.Name;

            var isSelected = IsSelected(resource);
            item.Label.IsSelected = isSelected;

            resource.GetDateBounds(out var start, out var finish);
            // The resource's own date bounds are mapped into fractions of the visible range.
            item.Bar.Area = InverseLerpDates(start, finish);
        }

        /// <summary>
        /// A resource counts as selected if any of its assignments is the keyframe-selected
        /// assignment, or if any instance of an assignment is in the instance selection. A resource
        /// with no assignments returns false.
        /// </summary>
        private bool IsSelected(ProgrammeResource resource)
        {
            foreach (var assignment in resource.TaskAssignments)
            {
                if (KeyframeSelection.Assignment == assignment)
                {
                    return true;
                }

                foreach (var instance in assignment.Instances)
                {
                    if (InstanceSelection.Contains(instance))
                    {
                        return true;
                    }
                }
            }

            return false;
        }
        
        private ResourceTimelineBar AddTaskBar(ProgrammeTask task)
        {
            // IsCurrent is read from CurrentTasks only here, when the bar is created.
            var isCurrent = CurrentTasks.Contains(task);

            var bar = new ResourceTimelineBar
            {
                IsWBS = task.IsImportedWBSNode,
                IsCurrent = isCurrent,
                CurrentColor = VALVIDEX.Controller.Unity.Colour(task),
                OnClicked = () => {SelectTask(task);},
                OnDoubleClicked = () => {SelectTaskAndFocus(task);},
                OnShowPopup = (rect, show) =>
                {
                    ResourceTimelineItems.OnShowTaskPopup(task, rect, show);
                }
            };
            // The non-current colour comes from the active theme sheet and is re-read for every
            // task bar when the sheet changes.
            SetNonCurrentColour(bar);

            RefreshTaskBar(task, bar);
        
            TaskBars.Add(task, bar);
            return bar;
        }

        private void SetAllNonCurrentColour()
        {
            foreach (var bar in TaskBars)
            {
                SetNonCurrentColour(bar.Value);
            }
            
            RefreshAllBars();
        }
        
        private void SetNonCurrentColour(ResourceTimelineBar bar)
        {
            bar.NonCurrentColor = ThemeController.CurrentColourSheet.GetColor(ElevationColors.Elevation1);
        }

        /// <summary>
        /// Both casts assume the task has start and finish dates; a null date throws
        /// InvalidOperationException. A bar is a parent when its task has at least one child.
        /// </summary>
        private void RefreshTaskBar(ProgrammeTask task, ResourceTimelineBar bar)
        {
            bar.Area = InverseLerpDates((DateTime) task.StartDateTime, (DateTime) task.FinishDateTime);
            bar.IsParent = task.ChildTasks.Count > 0;
        }
        #endregion
        
        ////////////////////////////////////////////////////////////////
        #region Position/Size
        
        private void RefreshAllLabels()
        {
            DelayCall.AddUnique(RefreshAllLabelsDelayed);
        }

        /// <summary>
        /// Selection changes affect only resource rows, so task bars are left unchanged here.
        /// </summary>
        private void RefreshAllLabelsDelayed()
        {
            foreach (var item in Items)
            {
                RefreshResourceItem(item.Key, item.Value);
            }
            ResourceTimelineItems.InvokeCollectionModified();
        }
        
        private void RefreshAllBars()
        {
            DelayCall.AddUnique(RefreshAllBarsDelayed);
        }
        
        /// <summary>
        /// Both resource areas and task areas are recomputed against the current view range.
        /// </summary>
        private void RefreshAllBarsDelayed()
        {
            foreach (var item in Items)
            {
                RefreshResourceItem(item.Key, item.Value);
            }

            foreach (var bar in TaskBars)
            {
                RefreshTaskBar(bar.Key, bar.Value);
            }
            ResourceTimelineItems.InvokeCollectionModified();
        }

        /// <summary>
        /// For a linear inverse lerp over a ten-day view, a date four days after the start maps to
        /// 0.4. Dates outside the view fall outside the 0 to 1 range.
        /// </summary>
        public double InverseLerpDate(DateTime dateTime)
        {
            return DateRange.InverseLerp(dateTime);
        }

        public Range<double> InverseLerpDates(DateTime start, DateTime finish)
        {
            return new Range<double>(InverseLerpDate(start), InverseLerpDate(finish));
        }

        #endregion

        ////////////////////////////////////////////////////////////////
        #region Input

        private void SelectTask(ProgrammeTask task)
        {
            if (task.IsSelectableTask)
            {
                ActiveTask.Value = task;
            }
        }
        
        /// <summary>
        /// The timeline's current time moves to the task start even when the task cannot be
        /// selected. A null start throws at the cast.
        /// </summary>
        private void SelectTaskAndFocus(ProgrammeTask task)
        {
            if (task.IsSelectableTask)
            {
                ActiveTask.Value = task;
            }

            ProjectTimeline.CurrentDateTime.Value = (DateTime) task.StartDateTime;
        }
        
        #endregion

        ////////////////////////////////////////////////////////////////
        #region DataEvents

        private static void GetKeyFrameExtents(ProgrammeTask task, ref DateTime? startDate, ref DateTime? endDate)
        {
            // Recursion visits children before the task's own assignments, so the extents cover
            // the whole subtree. Null bounds passed in mean that no extent has been found yet.
            if (task.ChildTasks != null)
            {
                foreach (var child in task.ChildTasks)
                {
                    GetKeyFrameExtents(child, ref startDate, ref endDate);
                }
            }

            foreach (var assignment in task.ResourceAssignments)
            {
                if (assignment.HasKeyframes() == false)
                {
                    continue;
                }
                
                var bounds = ObjectDistribution.GetKeyframeBounds(assignment);
                if (bounds == null)
                {
                    continue;
                }

                // Example: the bounds start null, assignment A has keyframes on day 3 to day 8,
                // and assignment B on day 1 to day 5. The result is start day 1 and end day 8.
                if (startDate == null || startDate.Value > bounds.Value.StartDateTime)
                {
                    startDate = bounds.Value.StartDateTime;
                }

                if (endDate == null || endDate.Value < bounds.Value.FinishDateTime)
                {
                    endDate = bounds.Value.FinishDateTime;
                }
            }
        }

        /// <summary>
        /// Renames use this handler too. Every data handler ignores its arguments and queues a full
        /// rebuild.
        /// </summary>
        private void OnTaskEdited(ProgrammeTask task)
        {
            RefreshItems();
        }

        private void OnTaskAssignedResources(ProgrammeTask task, HashSet<ResourceTaskAssignment> assignments)
        {
            RefreshItems();
        }
        
        private void OnTaskResourceAssignedKeyFrames(ProgrammeTask task, ResourceTaskAssignment assignment)
        {
            RefreshItems();
        }

        private void OnResourceUpdated(ProgrammeResource resource)
        {
            RefreshItems();
        }
        #endregion
    }
}
