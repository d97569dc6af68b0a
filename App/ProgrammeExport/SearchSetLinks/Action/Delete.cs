/*
 * Delete action for search set links: validation requires an exported group for the task, and
 * applying assigns null search set links to that task. PreApply is inherited from Base.
 */
namespace ProgrammeExport.SearchSetLinks.Action
{
  public class Delete : Base
  {
    public const string CName = "Delete";

    public static string DoesNotExistError(int id) => $"{CName} Action for TaskId({id}) does not exist yet";


    public Delete(ExporterGroup import) : base(import) { }

    public override void Apply(Context context) {
      if (TryGetTask(context, out var task)) {
        // Only the task id has to resolve here; the model name is not checked, unlike in
        // Base.Apply.
        context.DataController.TaskAssignSearchSetBimLinks(task.UniqueId, null);
      }
    }

    public override void Validate(Context context) {
      var found = Utils.TryFindGroup(context.Exports, Import.TaskId, out _, out _);
      if (!found) {
        context.Errors.Add(DoesNotExistError(Import.TaskId));
        return;
      }
      AddChange(context.Changes, context.Deletions);
    }
  }
}
