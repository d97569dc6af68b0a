/*
 * Finds the first group whose task id matches, reporting an index of -1 and a null group when none
 * does.
 */
using System.Collections.Generic;
namespace ProgrammeExport.SearchSetLinks
{
  public static class Utils
  {
    public static bool TryFindGroup(IList<ExporterGroup> groups, int taskId, out  ExporterGroup group, out int taskIndex) {
      taskIndex = groups.FindIndex(x => x.TaskId == taskId);
      if (taskIndex == -1) {
        group = null;
        return false;
      }
      group = groups[taskIndex];
      return true;
    }
  }
}
