/*
 * Keeps CurrentTasks filled with the Gantt tasks that have a duration and whose dates contain the
 * timeline's current date-time. The nested Controller rebuilds the whole list whenever the Gantt
 * task collection changes or the current date-time moves.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
using UnityEngine;

public class CurrentTasks : EventfulList<ProgrammeTask>, ICurrentTasks
{
    public class Controller : IDisposable
    {
        public readonly CurrentTasks CurrentTasks;
        public readonly IProgrammeTasks ProgrammeTasks;
        public readonly IProjectTimeline ProjectTimeline;

        public Controller(CurrentTasks currentTasks, IProgrammeTasks programmeTasks, IProjectTimeline timeline)
        {
            CurrentTasks = currentTasks;
            ProgrammeTasks = programmeTasks;
            ProjectTimeline = timeline;

            ProgrammeTasks.AllGanttTasks.OnCollectionModified += Gather;
            ProjectTimeline.CurrentDateTime.OnValueChanged += Gather;
            
            // The first gather fills the list before any event fires.
            Gather();
        }

        public void Dispose()
        {
            ProgrammeTasks.AllGanttTasks.OnCollectionModified -= Gather;
            ProjectTimeline.CurrentDateTime.OnValueChanged -= Gather;
        }
        
        void Gather()
        {
            List<ProgrammeTask> tempTasks = ObjectPool.AcquireList<ProgrammeTask>(0);

            foreach (ProgrammeTask t in ProgrammeTasks.AllGanttTasks) {
                if (t.HasDuration && t.DoDatesContain((System.DateTime)ProjectTimeline.CurrentDateTime, true)) {
                    tempTasks.Add(t);
                }
            }

            CurrentTasks.SetContents(tempTasks);
            
            // The pooled list is only borrowed for this call and goes back to the pool once
            // SetContents has used it.
            ObjectPool.Release(tempTasks);
        }
    }
}
