/*
 * Create action for search set links. Validation accepts the group only when no exported group
 * exists for the task, the task is found among the task import's results and the model exists. An
 * accepted group joins Changes and Creations, and applying it uses the shared Base steps.
 */
using Task = ProgrammeExport.Task;

namespace ProgrammeExport.SearchSetLinks.Action
{
  public class Create : Base
  {
    public const string CName = "Create";

    public static string AlreadyExistsError(int id) => $"{CName} Action for TaskId({id}) already exists";

    public static string MissingTaskError(int id) => $"{CName} Action for TaskId({id}) cannot find target task";

    public static string MissingModelError(int id, string modelName) => $"{CName} Action for TaskId({id}) cannot find target Model({modelName})";

    public Create(ExporterGroup import) : base(import) { }


    public override void Validate(Context context) {
      Task.Context taskContext = context.Exporter.TaskContext;

      // An exported group for the task means the task already has search set links, so Create
      // rejects it; the Update action handles existing links.
      var existsQuery = Utils.TryFindGroup(context.Exports, Import.TaskId, out var group, out var _);
      if (existsQuery) {
        context.Errors.Add(AlreadyExistsError(Import.TaskId));
        return;
      }
      // The task is looked up in the task import's results rather than in the programme, so a task
      // created by the same import can be targeted; Apply later resolves it through the
      // programme's task map.
      var query = Task.Utils.TryFindTask(taskContext.ImportResults, Import.TaskId, out var importedTask, out var _);
      if (!query) {
        context.Errors.Add(MissingTaskError(Import.TaskId));
        return;
      }
      var modelQuery = context.Exporter.ExportReferences.ModelExists(Import.ModelName, out var model);
      if (!modelQuery) {
        context.Errors.Add(MissingModelError(Import.TaskId, Import.ModelName));
        return;
      }
      AddChange(context.Changes, context.Creations);
    }
  }
}
