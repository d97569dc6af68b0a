/*
 * Keeps two observable task lists for the current programme and updates them from controller
 * events. The cake list holds tasks that are selectable leaves or carry BIM links or resource
 * assignments, ordered by start date. The Gantt list holds the programme's tasks that are not in
 * its exclusion set. The nested Controller is the only code shown that writes the lists. It
 * subscribes to the programme and data-event controllers when constructed, and Dispose must be
 * called to detach it.
 */
using Deets;
using VALVIDEX.Controller;
using System;
using System.Collections.Generic;
using System.Linq;

public class ProgrammeTasks : IProgrammeTasks
{
    /// <summary>
    /// Set when a programme is created and cleared to null on removal. The Gantt rebuild reads it.
    /// </summary>
    public EventfulValue<Programme> CurrentProgramme { get; private set; } = new();

    public IReadOnlyEventfulList<ProgrammeTask> AllCakeTasks => _allCakeTasks;
    private readonly EventfulList<ProgrammeTask> _allCakeTasks = new EventfulList<ProgrammeTask>();
    public IReadOnlyEventfulList<ProgrammeTask> AllGanttTasks => _allGanttTasks;
    private readonly EventfulList<ProgrammeTask> _allGanttTasks = new();

    public class Controller : IDisposable
    {
        public readonly ProgrammeTasks ProgrammeTasks;
        public readonly IProgrammeController ProgrammeController;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;

        public Controller(ProgrammeTasks programmeTasks, IProgrammeController programmeController, IProgrammeDataEventController programmeDataEventController)
        {
            ProgrammeTasks = programmeTasks;
            ProgrammeController = programmeController;
            ProgrammeDataEventController = programmeDataEventController;

            ProgrammeController.OnProgrammeCreated += OnProgrammeCreated;
            ProgrammeController.OnProgrammeRemoved += OnProgrammeRemoved;
            ProgrammeController.OnTasksChanged += OnTasksChanged;
            ProgrammeController.OnActivityCreated += OnTaskCreated;
            ProgrammeController.OnActivityRemoved += OnTaskRemoved;

            ProgrammeDataEventController.OnTaskAssignedResources += OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskAssignManualBimLinks += OnTaskAssignLinks;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks += OnTaskAssignLinks;
        }

        public void Dispose()
        {
            ProgrammeController.OnProgrammeCreated -= OnProgrammeCreated;
            ProgrammeController.OnProgrammeRemoved -= OnProgrammeRemoved;
            ProgrammeController.OnTasksChanged -= OnTasksChanged;
            ProgrammeController.OnActivityCreated -= OnTaskCreated;
            ProgrammeController.OnActivityRemoved -= OnTaskRemoved;

            ProgrammeDataEventController.OnTaskAssignedResources -= OnTaskAssignedResources;
            ProgrammeDataEventController.OnTaskAssignManualBimLinks -= OnTaskAssignLinks;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks -= OnTaskAssignLinks;
        }

        private void OnProgrammeCreated(Programme programme)
        {
            ProgrammeTasks.CurrentProgramme.Value = programme;

            // The current programme is set first because the rebuild below reads it to fill the
            // Gantt list.
            OnTasksChanged(ProgrammeController.IncludedTasks);
        }

        private void OnProgrammeRemoved(Programme programme, bool isProgrammeRefresh)
        {
            //Clear tha data on programme reload.
            ProgrammeTasks.CurrentProgramme.Value = null;

            ProgrammeTasks._allCakeTasks.Clear();
            ProgrammeTasks._allGanttTasks.Clear();
        }

        private void OnTasksChanged(List<ProgrammeTask> tasks)
        {
            var t = ObjectPool.AcquireList<ProgrammeTask>(0);

            // Tasks are filtered to leaves and linked or resourced tasks, then sorted by date
            // before they replace the cake list's contents.
            t.AddRange(tasks.Where(t => t.IsSelectableLeafTask || t.HasBimLinks || t.HasResourceAssignments));
            t.Sort(DateTimePeriodExtensions.CompareDates);

            ProgrammeTasks._allCakeTasks.SetContents(t);
            // The Gantt list ignores the tasks passed in and is rebuilt from the programme's full
            // task set minus its exclusions.
            ProgrammeTasks._allGanttTasks.SetContents(GatherNonExcludedTasks(ProgrammeTasks.CurrentProgramme));
        }

        /// <summary>
        /// For example, with tasks A, B and C and B's UniqueId excluded, this yields A and C. The
        /// query is evaluated lazily, when the result is consumed.
        /// </summary>
        public static IEnumerable<ProgrammeTask> GatherNonExcludedTasks(Programme programme) => programme.Tasks.Where(t => !programme.ExcludedTasks.Contains(t.UniqueId));

        private void OnTaskCreated(ProgrammeTask task)
        {
            //Both
            ProgrammeTasks._allCakeTasks.InsertByStartDate(task);
            // The cake list is kept in date order, while the Gantt list simply appends the new
            // task.
            ProgrammeTasks._allGanttTasks.Add(task);
        }

        private void OnTaskAssignedResources(ProgrammeTask task, HashSet<ResourceTaskAssignment> assignments)
        {
            // The assignment set is not used. Only the task's membership of the cake list is
            // rechecked.
            OnTaskAssignLinks(task);
        }

        private void OnTaskAssignLinks(ProgrammeTask task)
        {
            // Removal applies only to imported WBS tasks, so a non-imported task stays listed even
            // after losing its links.
            var isImported = task.IsImportedWBSNode;

            var shouldBeIn = task.HasBimLinks || task.HasResourceAssignments;
            var inList = ProgrammeTasks._allCakeTasks.Contains(task);

            //Case 1: Not in list, but have BIM data
            if (!inList & shouldBeIn)
            {
                ProgrammeTasks._allCakeTasks.InsertByStartDate(task);
                return;
            }

            //Case 2: In list, was imported, but has no bim links.
            if (inList & isImported && !shouldBeIn)
            {
                ProgrammeTasks._allCakeTasks.Remove(task);
                return;
            }
        }

        private void OnTaskRemoved(ProgrammeTask task)
        {
            ProgrammeTasks._allCakeTasks.Remove(task);
            ProgrammeTasks._allGanttTasks.Remove(task);
        }
    }
}
