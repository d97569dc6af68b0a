/*
 * Keeps a dictionary of timeline label and bar pairs, one per programme task, in step with the
 * task list, the visible date range and the colour theme, and turns clicks, renames, moves and
 * similar UI actions into events on the dictionary. The outer class only forwards ResetItem,
 * GetOrCreate and GetItem to delegates that the nested Controller installs in its constructor and
 * clears in Dispose. Controller builds items in its own Items dictionary and copies it into the
 * outer dictionary with SetContents during a deferred refresh. Task-list changes and view-bound
 * changes are queued through DelayCall.AddUnique rather than handled inline, while edits to a
 * single task update its item at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;
using UnityEngine;

public partial class TaskTimelineItems : EventfulDictionary<ProgrammeTask, TaskTimelineItem>, ITaskTimelineItems
{
    /// <summary>
    /// These three delegates stay null until a Controller is built for this instance and again
    /// after it is disposed, so the three forwarding methods then do nothing or return null.
    /// </summary>
    private Action<ProgrammeTask> _resetItem;
    private Func<ProgrammeTask, TaskTimelineItem> _getOrCreate;
    private Func<ProgrammeTask, TaskTimelineItem> _getItem;

    public void ResetItem(ProgrammeTask task) => _resetItem?.Invoke(task);

    public TaskTimelineItem GetOrCreate(ProgrammeTask task) => this._getOrCreate?.Invoke(task);
    
    public TaskTimelineItem GetItem(ProgrammeTask task) => this._getItem?.Invoke(task);

    /// <summary>
    /// Each event starts with a no-op handler, so Controller can raise it directly from label and
    /// bar callbacks without a null check.
    /// </summary>
    public event Action<ProgrammeTask> OnDelete = _ => { };
    public event Action<ProgrammeTask, bool> OnExpanded = (_, __) => { };
    public event Action<ProgrammeTask, RectTransform, bool> OnShowPopup = (_, __, ___) => { };
    public event Action<ProgrammeTask, string> OnRename = (_, __) => { };

    public event Action<ProgrammeTask, DateTime, DateTime, bool> OnTaskMoved = (_, __, ___, ____) => { };
    public event Action<ProgrammeTask, DateTime, DateTime> OnCreateSubTask = (_, __, ___) => {  };
    
    public partial class Controller :  IDisposable
    {
        public readonly TaskTimelineItems TaskTimelineItems; // Injected
        public readonly IProgrammeTasks ProgrammeTasks; // Injected
        public readonly IProjectTimeline ProjectTimeline; // Injected
        public readonly ITimeSpanView TimeSpanView; // Injected
        public readonly IActiveTask ActiveTask; // Injected
        public readonly ICurrentTasks CurrentTasks; // Injected
        public readonly IProgrammeDataEventController ProgrammeDataEventController; // Injected
        public readonly IThemeController ThemeController; // Injected
        public readonly ISelectableTaskSelectionController SelectableTaskSelectionController; // Injected

        private IReadOnlyEventfulList<ProgrammeTask> AllTasks => this.ProgrammeTasks.AllGanttTasks;
        /// <summary>
        /// This is read on every use, so each bar range is normalised against whatever the view
        /// shows at the moment it is computed.
        /// </summary>
        private DateTimePeriod DateRange => this.TimeSpanView.ViewBounds.Value;
        
        /// <summary>
        /// Items is the working copy that AddItem and RefreshItemsDelayed change directly; the
        /// outer dictionary only receives it through SetContents. SelectTask, SetExpanded,
        /// CalculateBarBounds and SetParentColoursRecursive look items up in the outer dictionary,
        /// so they do not find an item made by GetOrCreate until the next refresh has published it.
        /// </summary>
        private readonly Dictionary<ProgrammeTask, TaskTimelineItem> Items  = new();

        public Controller(
            TaskTimelineItems taskTimelineItems, 
            IProgrammeTasks programmeTasks, 
            IProjectTimeline projectTimeline, 
            ITimeSpanView timeSpanView,
            IActiveTask activeTask, 
            ICurrentTasks currentTasks, 
            IProgrammeDataEventController programmeDataEventController, 
            IThemeController themeController, 
            ISelectableTaskSelectionController selectableTaskSelectionController)
        {
            this.TaskTimelineItems = taskTimelineItems;
            ProgrammeTasks = programmeTasks;
            this.ProjectTimeline = projectTimeline;
            this.TimeSpanView = timeSpanView;
            this.ActiveTask = activeTask;
            this.CurrentTasks = currentTasks;
            this.ProgrammeDataEventController = programmeDataEventController;
            ThemeController = themeController;
            this.SelectableTaskSelectionController = selectableTaskSelectionController;

            // Seeding from the outer dictionary reuses label and bar objects it already holds
            // instead of rebuilding them; RefreshItems then queues a reconciliation against the
            // current task list.
            foreach (KeyValuePair<ProgrammeTask,TaskTimelineItem> item in this.TaskTimelineItems)
            {
                this.Items.Add(item.Key, item.Value);
            }
            RefreshItems();
            
            // ResetItem is routed to OnTaskEdited, so an external reset refreshes the task's text,
            // colours, parent colours and the bar bounds of its whole subtree.
            this.TaskTimelineItems._resetItem = (task) => OnTaskEdited(task);
            this.TaskTimelineItems._getOrCreate = GetOrCreate;
            this.TaskTimelineItems._getItem = GetItem;

            // Subscribe
            this.AllTasks.OnCollectionModified += RefreshItems;
            this.TimeSpanView.ViewBounds.OnValueChanged += RecalculateBarBoundsAndNotify;
            this.ProgrammeDataEventController.OnProgrammeTaskEdited += OnTaskEdited;
            this.ProgrammeDataEventController.OnProgrammeTaskRenamed += OnTaskEdited;
            this.ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += OnTaskAssignedKeyframes;
            this.ThemeController.OnSheetChanged += SetAllNonCurrentColour;
        }

        /// <summary>
        /// Undoes every delegate and subscription set in the constructor; after this the outer
        /// dictionary's GetOrCreate and GetItem return null.
        /// </summary>
        public void Dispose()
        {
            this.TaskTimelineItems._resetItem = null;
            this.TaskTimelineItems._getOrCreate = null;
            this.TaskTimelineItems._getItem = null;
            this.AllTasks.OnCollectionModified -= RefreshItems;
            this.TimeSpanView.ViewBounds.OnValueChanged -= RecalculateBarBoundsAndNotify;
            this.ProgrammeDataEventController.OnProgrammeTaskEdited -= OnTaskEdited;
            this.ProgrammeDataEventController.OnProgrammeTaskRenamed -= OnTaskEdited;
            this.ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= OnTaskAssignedKeyframes;
            this.ThemeController.OnSheetChanged -= SetAllNonCurrentColour;
        }

        /// <summary>
        /// Refreshes the task's label and bar, its children's parent colours and bar bounds.
        /// </summary>
        private void OnTaskEdited(ProgrammeTask task)
        {
            // A task that has no item yet gets a full deferred refresh instead, which adds it and
            // any missing ancestors.
            if (!this.Items.TryGetValue(task, out TaskTimelineItem item))
            {
                RefreshItems();
                return;
            }
            item.Label.LabelName = task.Name;
            item.Label.Color = task.Colour();
            item.Bar.CurrentColor = task.Colour();
            // Each descendant's colour strip contains this task's colour, and each child's
            // NormalizedBounds comes from this task's range, so both steps cover the whole
            // subtree.
            SetParentColoursRecursive(task, item);
            CalculateBarBounds(task, true);
            this.TaskTimelineItems.InvokeCollectionModified();
        }

        private void RefreshItems()
        {
            DelayCall.AddUnique(RefreshItemsDelayed);
        }

        /// <summary>
        /// Reconciles items with AllTasks: it removes items for tasks that are gone, refreshes the
        /// bars that remain, adds new tasks with their missing ancestors, and then publishes Items.
        /// </summary>
        private void RefreshItemsDelayed()
        {
            HashSet<ProgrammeTask> currentTasks = ObjectPool.AcquireSet<ProgrammeTask>();
            currentTasks.UnionWith(this.AllTasks);
            
            // Remove deleted items
            foreach (ProgrammeTask item in this.TaskTimelineItems.Keys)
            {
                if (!currentTasks.Contains(item))
                {
                    this.Items.Remove(item);
                }
            }
            
            // This runs before new items are added because AddItem already computes each new bar
            // through RefreshTaskBar.
            RecalculateBarBounds();
            
            // Add new items
            foreach (ProgrammeTask task in currentTasks)
            {
                // The check is against the outer dictionary, but AddItemRecursiveUp checks Items,
                // so a task already created by GetOrCreate and not yet published is not added
                // twice.
                if (!this.TaskTimelineItems.ContainsKey(task))
                {
                    AddItemRecursiveUp(task);
                }
            }
            // The pooled set goes back to the pool here and must not be used after this line.
            ObjectPool.Release(currentTasks);

            // When SetContents returns false, the collection-modified notification is raised
            // explicitly, so listeners are told on that path as well.
            if (!this.TaskTimelineItems.SetContents(this.Items, false))
            {
                this.TaskTimelineItems.InvokeCollectionModified();
            }
        }

        private void AddItemRecursiveUp(ProgrammeTask task)
        {
            // Recursively add all tasks from this one
            while (task != null && !this.Items.ContainsKey(task))
            {
                AddItem(task);
                task = task.ParentTask;
            }
        }

        /// <summary>
        /// Adds only this task, not its ancestors, and writes only to Items, not to the outer
        /// dictionary.
        /// </summary>
        private TaskTimelineItem GetOrCreate(ProgrammeTask task)
        {
            if (!this.Items.TryGetValue(task, out TaskTimelineItem item))
            {
                item = AddItem(task);
            }
            return item;
        }
        
        private TaskTimelineItem GetItem(ProgrammeTask task)
        {
            this.Items.TryGetValue(task, out TaskTimelineItem item);
            return item;
        }

        private TaskTimelineItem AddItem(ProgrammeTask task)
        {
            // IsCurrent is set only here; RefreshTaskBar leaves it unchanged.
            bool isCurrent = this.CurrentTasks.Contains(task);
            
            // Each callback captures the task, so clicks go to selection and expansion, while
            // delete and rename go straight to the outer dictionary's events.
            TaskTimelineLabel label = new()
            {
                LabelName = task.Name,
                TaskId = task.UniqueTaskId,
                Color = task.Colour(),
                IsVBCreated = task.IsCreatedByLorsaniaBuilder,
                OnClicked = () => SelectTask(task),
                OnDoubleClicked = () => SelectTaskAndFocus(task),
                OnDeleted = () => this.TaskTimelineItems.OnDelete(task),
                OnExpanded = (isExpanded) => SetExpanded(task, isExpanded),
                OnRenamed = name => this.TaskTimelineItems.OnRename(task, name),
            };
            // The indent level is passed by ref and starts from the new label's value;
            // GetParentColors adds one for each ancestor that is not an imported WBS node.
            label.ParentColours = GetParentColors(task, ref label.ParentColourIndentLevel);
            
            TaskTimelineBar bar = new()
            {
                IsWBS = task.IsImportedWBSNode,
                IsSelectable = task.IsSelectableTask,
                IsCurrent = isCurrent,
                CurrentColor = task.Colour(),
                TaskRange = this.DateRange.InverseLerp(task),
                OnClicked = () => SelectTask(task),
                OnDoubleClicked = () => SelectTaskAndFocus(task),
                OnTaskMoved = (start, end, isTrim) => this.TaskTimelineItems.OnTaskMoved(task, start, end, isTrim),
                OnSubTaskCreated = (start, end) => this.TaskTimelineItems.OnCreateSubTask(task, start, end),
                OnShowPopup = (rect, show) => this.TaskTimelineItems.OnShowPopup(task, rect, show),
            };

            // The non-current colour comes from the theme sheet's Elevation1 entry and is set
            // again for all bars when the sheet changes.
            SetNonCurrentColour(bar);

            // A newly built item for the active task starts selected on both its label and its
            // bar.
            if (task == this.ActiveTask.Value)
            {
                bar.IsSelected = true;
                label.IsSelected = true;
            }
            
            TaskTimelineItem item = new(label, bar);
            this.Items.Add(task, item);
            
            // This runs after the item is stored and sets what the initialiser does not:
            // editability, parent bounds, trimming bounds and IsParent.
            RefreshTaskBar(task, item.Bar);

            return item;
        }

        private void SetAllNonCurrentColour()
        {
            foreach (KeyValuePair<ProgrammeTask,TaskTimelineItem> item in this.Items)
            {
                SetNonCurrentColour(item.Value.Bar);
            }
            // Queues a refresh so that listeners are notified after the recolouring.
            RefreshItems();
        }

        private void SetNonCurrentColour(TaskTimelineBar bar)
        {
            bar.NonCurrentColor = this.ThemeController.CurrentColourSheet.GetColor(ElevationColors.Elevation1);
        }

        /// <summary>
        /// Builds a root-first list of ancestor colours. For C under B under root A, where A is a
        /// WBS node and B is not: at C the parent B adds one to the level, at B the parent A adds
        /// nothing, and at A the list starts empty, so the result is [A, B] and the level rises by
        /// 1.
        /// </summary>
        private static List<Color> GetParentColors(ProgrammeTask task, ref int parentIndentLevel)
        {
            if (task.ParentTask == null)
            {
                return new();
            }

            if (!task.ParentTask.IsImportedWBSNode)
            {
                parentIndentLevel++;
            }
            
            List<Color> list = GetParentColors(task.ParentTask, ref parentIndentLevel);
            list.Add(task.ParentTask.Colour());
            return list;
        }
        
        private void SelectTask(ProgrammeTask task)
        {
            // Selectable tasks become the active task; any other task toggles its expansion
            // instead.
            if (task.IsSelectableTask)
            {
                this.ActiveTask.Value = task;
                this.SelectableTaskSelectionController.SelectTask(task);
                return;
            }
            
            if (!this.TaskTimelineItems.TryGetValue(task, out TaskTimelineItem item))
            {
                return;
            }
            
            // This raises OnExpanded with the opposite of the label's state but does not set
            // Label.IsExpanded, unlike SetExpanded.
            bool newValue = !item.Label.IsExpanded;
            this.TaskTimelineItems.OnExpanded(task, newValue);
        }
        
        private void SelectTaskAndFocus(ProgrammeTask task)
        {
            SelectTask(task);
            // After selecting, the project timeline's current time moves to the task's start.
            this.ProjectTimeline.CurrentDateTime.Value = (DateTime)task.StartDateTime;
        }
        
        private void SetExpanded(ProgrammeTask task, bool isExpanded)
        {
            if (!this.TaskTimelineItems.TryGetValue(task, out TaskTimelineItem item))
            {
                return;
            }

            item.Label.IsExpanded = isExpanded;
            this.TaskTimelineItems.OnExpanded(task, isExpanded);
        }

        private void RecalculateBarBoundsAndNotify()
        {
            // View-bound changes are deferred like task-list changes; the deferred pass
            // recalculates every bar and then notifies once.
            DelayCall.AddUnique(RecalculateBarBoundsAndNotifyDelayed);
        }
        
        private void RecalculateBarBoundsAndNotifyDelayed()
        {
            RecalculateBarBounds();
            this.TaskTimelineItems.InvokeCollectionModified();
        }
        
        private void RecalculateBarBounds()
        {
            foreach (KeyValuePair<ProgrammeTask,TaskTimelineItem> item in this.Items)
            {
                RefreshTaskBar(item.Key, item.Value.Bar);
            }
        }

        /// <summary>
        /// With recursive set, the walk goes through the whole subtree and still descends below
        /// children that have no published item.
        /// </summary>
        private void CalculateBarBounds(ProgrammeTask task, bool recursive)
        {
            if (this.TaskTimelineItems.TryGetValue(task, out TaskTimelineItem item))
            {
                RefreshTaskBar(task, item.Bar);
            }
            if (recursive)
            {
                foreach (ProgrammeTask child in task.ChildTasks)
                {
                    CalculateBarBounds(child, recursive);
                }
            }
        }
        
        /// <summary>
        /// All ranges are normalised to the current view. With a view from 1 to 11 January, a task
        /// running from 3 to 5 January gives a TaskRange of 0.2 to 0.4. A root task gets bounds of
        /// 0 to 1, which is the whole view.
        /// </summary>
        private void RefreshTaskBar(ProgrammeTask task, TaskTimelineBar bar)
        {
            bar.IsEditable = task.IsCreatedByLorsaniaBuilder;
            bar.TaskRange = this.DateRange.InverseLerp(task);
            bar.NormalizedBounds = task.ParentTask != null ? this.DateRange.InverseLerp(task.ParentTask) : new Range<double>(0, 1);
            
            DateTimePeriod? keyFrameBounds = GetKeyFrameBounds(task);
            // The trimming bounds come from the keyframe span when there is one, and otherwise
            // from the inverted task range.
            bar.NormalizedTrimmingBounds = keyFrameBounds.HasValue 
                ? this.DateRange.InverseLerp(keyFrameBounds.Value)
                : bar.TaskRange.GetInverted();
            
            bar.IsParent = task.ChildTasks.Count > 0;
        }

        /// <summary>
        /// Returns the span covering keyframes on this task's own assignments and on all its
        /// descendants, folding each one in with Encapsulate from a null start; it stays null when
        /// none of them has keyframes.
        /// </summary>
        public static DateTimePeriod? GetKeyFrameBounds(ProgrammeTask task)
        {
            DateTimePeriod? keyframeBounds = default;
            
            if (task.ChildTasks != null)
            {
                foreach (ProgrammeTask child in task.ChildTasks)
                {
                    keyframeBounds = DateTimePeriodExtensions.Encapsulate(keyframeBounds, GetKeyFrameBounds(child));
                }
            }
            
            foreach (ResourceTaskAssignment assignment in task.ResourceAssignments)
            {
                if (assignment.HasKeyframes())
                {
                    keyframeBounds = DateTimePeriodExtensions.Encapsulate(keyframeBounds, ObjectDistribution.GetKeyframeBounds(assignment));
                }
            }
            return keyframeBounds;
        }

        /// <summary>
        /// Expands ancestors from the root down. For C under B under A, it expands A and then B,
        /// and leaves C itself unchanged.
        /// </summary>
        private void SetExpandedRecursive(ProgrammeTask task)
        {
            if (task.ParentTask != null)
            {
                SetExpandedRecursive(task.ParentTask);
                SetExpanded(task.ParentTask, true);
            }
        }
        
        private void SetParentColoursRecursive(ProgrammeTask task, TaskTimelineItem item)
        {
            // GetParentColors only adds to the level, so without this reset the indent would grow
            // with every edit.
            item.Label.ParentColourIndentLevel = 0; // Reset indent level
            item.Label.ParentColours = GetParentColors(task, ref item.Label.ParentColourIndentLevel);

            // Recursively call this function on child tasks
            foreach (ProgrammeTask childTask in task.ChildTasks)
            {
                // A child with no published item is skipped together with its whole subtree.
                if (this.TaskTimelineItems.TryGetValue(childTask, out TaskTimelineItem childItem))
                {
                    SetParentColoursRecursive(childTask, childItem);
                }
            }
        }
        
        private void OnTaskAssignedKeyframes(ProgrammeTask task, ResourceTaskAssignment a)
        {
            // This refreshes only this task's bar. Ancestors' trimming bounds include descendant
            // keyframes, but they are not recalculated here.
            CalculateBarBounds(task, false);
        }
    } 
}
