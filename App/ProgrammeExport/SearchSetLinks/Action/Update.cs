/*
 * Update action for search set links. Validation requires an exported group for the task, the task
 * among the task import's results and an existing model. An accepted group joins Changes and
 * Updates, and applying it uses the shared Base steps.
 */
using Task = ProgrammeExport.Task;

namespace ProgrammeExport.SearchSetLinks.Action
{
  public class Update : Base
  {
    public const string CName = "Update";

    public static string DoesNotExistError(int id) => $"{CName} Action for TaskId({id}) does not exist yet";
    public static string UnchangedWarning(int id) => $"{CName} Action for TaskId({id}) is unchanged";

    public static string MissingTaskError(int id) => $"{CName} Action for TaskId({id}) cannot find target task";
    public static string MissingModelError(int id, string modelName) => $"{CName} Action for TaskId({id}) cannot find target Model({modelName})";


    public Update(ExporterGroup import) : base(import) { }

    public override void Validate(Context context) {
      Task.Context taskContext = context.Exporter.TaskContext;

      var existsQuery = Utils.TryFindGroup(context.Exports, Import.TaskId, out var existingImport, out var _);
      if (!existsQuery) {
        context.Errors.Add(DoesNotExistError(Import.TaskId));
        return;
      }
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
      // The change is added before the unchanged check, so an unchanged group is still applied;
      // Base.Apply then skips the write if the task's links already match.
      AddChange(context.Changes, context.Updates);

      // Equality covers the task, the model, the behaviour type, the mode and every clause row, so
      // a difference in any of these suppresses this warning.
      if (Import.Equals(existingImport)) {
        context.Warnings.Add(UnchangedWarning(Import.TaskId));
        return;
      }
    }
  }
}
