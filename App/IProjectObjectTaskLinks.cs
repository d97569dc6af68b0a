using System.Collections.Generic;

/// <summary>
/// Links each project object to tasks and their BIM link sets.
/// </summary>
public interface IProjectObjectTaskLinks
{
    void Add(IProjectObject projectObject, VALVIDEX.Controller.ProgrammeTask task, TaskBimLinks links);
    /// <summary>
    /// Returns false when the object has no links. The enumerator is a struct, so pass it by ref if
    /// it is used outside this call.
    /// </summary>
    bool TryGetEnumerator(IProjectObject projectObject, out Dictionary<VALVIDEX.Controller.ProgrammeTask, List<BimLinksSet>>.Enumerator enumerator);
    /// <summary>
    /// Returns false when the object has no links of type T; else enumerates each task with each of its links of type T.
    /// </summary>
    bool TryGetEnumerator<T>(IProjectObject projectObject, out IEnumerator<(VALVIDEX.Controller.ProgrammeTask task, T links)> enumerator) where T : TaskBimLinks;
    bool HasAny<T>(IProjectObject projectObject) where T : TaskBimLinks;
    /// <summary>
    /// Counts the object's links of type T over all its tasks.
    /// </summary>
    bool HasAny<T>(IProjectObject projectObject, out int count) where T : TaskBimLinks;
    void Clear();
}
