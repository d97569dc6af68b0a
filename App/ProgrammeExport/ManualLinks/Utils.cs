/*
 * Helpers that build an export row for a task with manual links and that find an imported row by
 * its task id.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
namespace ProgrammeExport.ManualLinks
{
  public static class Utils
  {
    public static bool TryCreate(BimLinkContext context, ProgrammeTask task, out Exporter exporter) {
      if (task.HasManualBimLinks) {
        exporter = new Exporter(context, task, task.ManualBimLinks);
        return true;
      }
      exporter = null;
      return false;
    }


    public static bool TryFindImport(IList<Exporter> exporters, int taskId, out Exporter exporter, out int index) {
      // The first row with the task id wins; when none matches, index is -1 and exporter is null.
      index = exporters.FindIndex(x => x.TaskId == taskId);
      if (index == -1) {
        exporter = null;
        return false;
      }
      exporter = exporters[index];
      return true;
    }
  }
}
