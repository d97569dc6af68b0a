using UnityEngine;
using VALVIDEX.Controller;

/// <summary>
/// Some active programmeTask, consider it a last minute global.
/// </summary>
public interface IActiveTask : IEventfulValue<ProgrammeTask>
{
   /// <summary>
   /// Moves the active task through the given list. The sign of direction picks forwards or
   /// backwards.
   /// </summary>
   void SelectNextTask(IReadOnlyEventfulList<ProgrammeTask> tasks, int direction);
}
