/*
 * Maintains LinkedTasks as the subset of the programme's included tasks that have BIM links. The
 * nested Controller rebuilds it from the included task list at construction and on each
 * tasks-changed event. It adds or removes single tasks as they are created, removed or edited, and
 * empties the list when a programme is removed.
 */
using System;
using VALVIDEX.Controller;
using System.Collections.Generic;

public class LinkedTasks : EventfulList<ProgrammeTask>, ILinkedTasks
{
	public class Controller : IDisposable
	{
		private readonly LinkedTasks _linkedTasks;

		private readonly IProgrammeDataEventController _programmeDataEventController;
        private readonly IProgrammeController _programmeController;

		public Controller(LinkedTasks linkedTasks, IProgrammeDataEventController programmeDataEventController, IProgrammeController programmeController)
		{
			_linkedTasks                 = linkedTasks;
			_programmeDataEventController = programmeDataEventController;
			_programmeController         = programmeController;

			_programmeDataEventController.OnProgrammeRemoved         += HandleProgrammeRemoved;
			_programmeDataEventController.OnTaskAssignSearchSetBimLinks += HandleTaskEdited;
			_programmeDataEventController.OnTaskAssignManualBimLinks    += HandleTaskEdited;
			_programmeDataEventController.OnProgrammeTaskEdited         += HandleTaskEdited;

			_programmeController.OnTasksChanged += HandleActiveTasksChanged;
            _programmeController.OnActivityCreated += HandleTaskCreated;
            _programmeController.OnActivityRemoved += HandleTaskRemoved;

            // Seeds the list from the tasks included at construction time, before any change event
            // arrives.
            HandleActiveTasksChanged(_programmeController.IncludedTasks);
        }

        public void Dispose()
        {
            // Mirrors each subscription in the constructor; a handler added there without a
            // removal here stays attached after Dispose.
            _programmeDataEventController.OnProgrammeRemoved -= HandleProgrammeRemoved;
            _programmeDataEventController.OnTaskAssignSearchSetBimLinks -= HandleTaskEdited;
            _programmeDataEventController.OnTaskAssignManualBimLinks    -= HandleTaskEdited;
            _programmeDataEventController.OnProgrammeTaskEdited         -= HandleTaskEdited;

            _programmeController.OnTasksChanged -= HandleActiveTasksChanged;
            _programmeController.OnActivityCreated -= HandleTaskCreated;
            _programmeController.OnActivityRemoved -= HandleTaskRemoved;
        }

        private void HandleProgrammeRemoved(Programme _, bool __) => _linkedTasks.Clear();

        private void HandleActiveTasksChanged(List<ProgrammeTask> tasks)
        {
            List<ProgrammeTask> tempTasks = new();

            foreach (ProgrammeTask t in tasks) {
                if (t.HasBimLinks) {
                    tempTasks.Add(t);
                }
            }

            _linkedTasks.SetContents(tempTasks);
        }

        /// <summary>
        /// A task that has links is added. When it is already present, the collection-modified
        /// event is raised instead, so listeners still see the edit. A task that has lost its links
        /// is removed.
        /// </summary>
        private void HandleTaskEdited(ProgrammeTask task)
		{
			if (task.HasBimLinks) {
				if (!_linkedTasks.AddIfNew(task)) {
					_linkedTasks.InvokeCollectionModified();
				}
			} else {
				_linkedTasks.Remove(task);
			}
		}

		/// <summary>
		/// Created tasks without links are ignored; a later edit that adds links is picked up by
		/// HandleTaskEdited.
		/// </summary>
		private void HandleTaskCreated(ProgrammeTask task)
		{
			if (task.HasBimLinks) {
				_linkedTasks.AddIfNew(task);
			}
		}

		private void HandleTaskRemoved(ProgrammeTask task) => _linkedTasks.Remove(task);
	}
}
