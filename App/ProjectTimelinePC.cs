/*
 * Builds the project timeline with a controls-visibility value and recomputes its date range from
 * the programme's tasks. Controller listens for task collection changes and defers the
 * recalculation through DelayCall. It then sets ProjectDateRange to the period spanning all tasks,
 * falling back to the default range or to the programme period.
 */
using System;
using VALVIDEX;
using VALVIDEX.Controller;
using VALVIDEX.Model;

public class ProjectTimelinePC : ProjectTimeline
{
    public ProjectTimelinePC(IProjectController projectController) : base(InitializeControlsVisibility(projectController))
    {
    }

    private static EventfulValue<bool> InitializeControlsVisibility(IProjectController projectController)
    {
        // When the TaskTimeline feature is hidden, visibility is locked to false. Otherwise it is
        // a local preference stored per project data GUID that defaults to true.
        return Features.TaskTimeline.Level == FeatureLevel.Hide
            ? EventfulValue<bool>.LockedValue(false)
            : LocalPrefs.Bool.Get($"ProjectTimeline.ControlsVisibility.{projectController.ProjectDataGuid}", true);
    }

    public class Controller : IDisposable
    {
        public readonly ProjectTimelinePC ProjectTimeline;
        public readonly IProgrammeController ProgrammeController;
        public readonly IProgrammeTasks ProgrammeTasks;
        public Controller(
            ProjectTimelinePC projectTimeline,
            IProgrammeController programmeController,
            IProgrammeTasks programmeTasks)
        {
            ProjectTimeline = projectTimeline;
            ProgrammeController = programmeController;
            ProgrammeTasks = programmeTasks;
            ProgrammeTasks.AllCakeTasks.OnCollectionModified += DelayedCalculateDateRange;
        }

        public void Dispose()
        {
            ProgrammeTasks.AllCakeTasks.OnCollectionModified -= DelayedCalculateDateRange;
        }

        private void DelayedCalculateDateRange()
        {
            // AddUnique queues CalculateDateRange instead of running it on every modification.
            DelayCall.AddUnique(CalculateDateRange);
        }

        private void CalculateDateRange()
        {
            if (ProgrammeTasks.AllCakeTasks.IsNullOrEmpty())
            {
                // With no tasks, the timeline falls back to its default range.
                ProjectTimeline.SetDefaultDateRange();
                return;
            }
            // Starts from DateTimePeriod.MaxMin and widens it with each task through Encapsulate.
            var period = DateTimePeriod.MaxMin;
            foreach (var task in ProgrammeTasks.AllCakeTasks)
            {
                period = period.Encapsulate(task);
            }
            // If the task dates are inconsistent, calculate from the programme instead.
            if (period.FinishDateTime < period.StartDateTime)
            {
                period = new DateTimePeriod(ProgrammeTasks.CurrentProgramme.Value);
            }
            ProjectTimeline.ProjectDateRange.Value = period;
        }
    }
}
