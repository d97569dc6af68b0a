/*
 * Holds the currently selected programme task and keeps it valid. A value-changing hook can veto
 * moves onto unselectable tasks, and GetNextSelectableTask walks a task list from an index to the
 * next selectable entry. The nested Controller listens to programme data events and re-raises the
 * value's changed event when the active task or one of its assigned resources is edited. It also
 * picks a new task when the task list no longer contains the current one.
 */
using System;
using VALVIDEX.Controller;

public class ActiveTask : EventfulValue<ProgrammeTask>, IActiveTask
{
    /// <summary>
    /// Always installs the veto, so a default-built ActiveTask refuses unselectable tasks once it
    /// holds a value.
    /// </summary>
    public ActiveTask() {
        base.OnValueChanging += BlockUnselectableTasks;
    }

    /// <summary>
    /// Passing true leaves the hook off, so any task, selectable or not, can be assigned.
    /// </summary>
    public ActiveTask(bool allowUnselectableTasks)
    {
        if (!allowUnselectableTasks) {
            base.OnValueChanging += BlockUnselectableTasks;
        }
    }

    /// <summary>
    /// Rewrites the incoming value through the ref parameter: when a task is already held and the
    /// new one is non-null but unselectable, the new value becomes the current one, so the
    /// assignment changes nothing. Null always gets through, and so does the first task assigned
    /// while Value is null.
    /// </summary>
    void BlockUnselectableTasks(ref ProgrammeTask task)
    {
        if (Value != null && task != null && !task.IsSelectableTask) {
            task = Value;
        }
    }

    public void SelectNextTask(IReadOnlyEventfulList<ProgrammeTask> tasks, int direction)
    {
        Value = GetNextSelectableTask(tasks, tasks.IndexOf(Value), direction);
    }

    /// <summary>
    /// Steps from index by direction until a selectable task is found, without wrapping, and
    /// returns null for a null or empty list. Example: with [A selectable, B not, C selectable],
    /// index 0 and direction 1 skip B and return C, while direction -1 runs off the start and
    /// returns A.
    /// </summary>
    public static ProgrammeTask GetNextSelectableTask(IReadOnlyEventfulList<ProgrammeTask> tasks, int index, int direction)
    {
        if (tasks.IsNullOrEmpty()) {
            return null;
        }

        // An index with no item, such as -1, restarts at the first task, returns it if it is
        // selectable, and otherwise forces a forward scan.
        if (!tasks.TryGet(index, out ProgrammeTask firstTask)) {
            index = 0;
            firstTask = tasks[index];

            if (firstTask.IsSelectableTask) {
                return firstTask;
            }

            direction = 1;
        }

        while (tasks.TryGet(index += direction, out ProgrammeTask foundTask)) {
            if (!foundTask.IsSelectableTask) {
                continue;
            }

            return foundTask;
        }

        // Nothing selectable lies in that direction, so the starting task comes back; after the
        // fallback this can be tasks[0] even when it is unselectable.
        return firstTask;
    }

    public class Controller : IDisposable
    {
        public readonly IActiveTask ActiveTask;
        public readonly IProgrammeTasks ProgrammeTasks;
        public readonly IProgrammeController ProgrammeController;
        public readonly IProgrammeDataEventController ProgrammeDataEventController;

        public Controller(IActiveTask activeTask, IProgrammeTasks programmeTasks, IProgrammeController programmeController, IProgrammeDataEventController programmeDataEventController)
        {
            ActiveTask = activeTask;
            ProgrammeTasks = programmeTasks;
            ProgrammeController = programmeController;
            ProgrammeDataEventController = programmeDataEventController;

            ProgrammeTasks.AllCakeTasks.OnCollectionModified += OnTasksChanged;

            ProgrammeDataEventController.OnProgrammeTaskEdited += OnTaskChanged;
            ProgrammeDataEventController.OnProgrammeTaskRenamed += OnTaskRenamed;

            ProgrammeDataEventController.OnTaskAssignManualBimLinks += OnTaskChanged;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks += OnTaskChanged;
            ProgrammeDataEventController.OnTaskAssignedResources += OnTaskChanged;
            ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames += OnTaskChanged;

            ProgrammeDataEventController.OnResourceUpdated += OnResourceUpdated;
        }

        public void Dispose()
        {
            ProgrammeTasks.AllCakeTasks.OnCollectionModified -= OnTasksChanged;
            ProgrammeDataEventController.OnProgrammeTaskEdited -= OnTaskChanged;
            ProgrammeDataEventController.OnProgrammeTaskRenamed -= OnTaskRenamed;

            ProgrammeDataEventController.OnTaskAssignManualBimLinks -= OnTaskChanged;
            ProgrammeDataEventController.OnTaskAssignSearchSetBimLinks -= OnTaskChanged;
            ProgrammeDataEventController.OnTaskAssignedResources -= OnTaskChanged;
            ProgrammeDataEventController.OnTaskResourceAssignedKeyFrames -= OnTaskChanged;

            ProgrammeDataEventController.OnResourceUpdated -= OnResourceUpdated;
        }

        void OnTaskChanged(ProgrammeTask task, object _)
        {
            OnTaskChanged(task);
        }

        /// <summary>
        /// Raising the changed event without assigning lets listeners refresh after an edit, since
        /// the value is still the same reference.
        /// </summary>
        void OnTaskChanged(ProgrammeTask task)
        {
            if (ActiveTask.Value != task) {
                return;
            }

            ActiveTask.InvokeOnValueChanged();
        }

        /// <summary>
        /// Re-raises once if any assignment on the active task uses the updated resource; the
        /// return stops repeat raises when several assignments share it.
        /// </summary>
        void OnResourceUpdated(TELSANIA.Resources.ProgrammeResource resource)
        {
            if (ActiveTask.Value == null || !ActiveTask.Value.HasResourceAssignments) {
                return;
            }

            foreach (ResourceTaskAssignment assignment in ActiveTask.Value.ResourceAssignments) {
                if (assignment.Resource != resource) {
                    continue;
                }

                ActiveTask.InvokeOnValueChanged();
                return;
            }
        }

        /// <summary>
        /// Keeps the active task while the list still contains it. Otherwise the first selectable
        /// task is chosen, because index -1 fails TryGet and the scan restarts at 0. An empty list
        /// sets Value to null.
        /// </summary>
        void OnTasksChanged()
        {
            IReadOnlyEventfulList<ProgrammeTask> tasks = ProgrammeTasks.AllCakeTasks;

            if (ActiveTask.Value != null && tasks.Contains(ActiveTask.Value)) {
                return;
            }

            ActiveTask.Value = GetNextSelectableTask(tasks, -1, 1);
        }

        void OnTaskRenamed(ProgrammeTask task)
        {
            if (ActiveTask.Value != task) {
                return;
            }

            ActiveTask.InvokeOnValueChanged();
        }
    }
}
