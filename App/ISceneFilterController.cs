/*
 * Filters programme tasks for the scene, tests single tasks, and finds conflict groups for an
 * object's instances, raising an event when the filter changes.
 */
using Deets;
using VALVIDEX.Controller;
using System;

public interface ISceneFilterController
{
    event Action OnFilterChanged;

    EventfulList<ProgrammeTask> SceneFilteredTasks { get; }
    bool Allows(ProgrammeTask task);
    System.Collections.Generic.HashSet<TaskElementConflictGroup> GetConflictsForElements(IProjectObject projectObject, IEventfulHashSet<int> instanceIds);
}
