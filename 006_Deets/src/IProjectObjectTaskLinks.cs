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
    void Clear();
}
