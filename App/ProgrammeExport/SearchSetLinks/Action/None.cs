/*
 * Action for rows that request no change: PreApply and Apply do nothing, and the action never
 * joins Changes. Validate only adds a warning, either when the task has no exported group or when
 * the imported group differs from it.
 */
using VALVIDEX.Controller;

namespace ProgrammeExport.SearchSetLinks.Action
{
  public class None : Base
  {
    public const string CName = "None";

    public static string NewWarning(int id) => $"{CName} Action for TaskId({id}) is new";
    public static string ChangedWarning(int id) => $"{CName} Action for TaskId({id}) has changes";


    public None(ExporterGroup import) : base(import) { }


    public override void PreApply(Context context) { }

    public override void Apply(Context context) { }


    public override void Validate(Context context) {
      // The return value is ignored; existingImport is null when no group matches, and that null
      // marks the group as new.
      Utils.TryFindGroup(context.Exports, Import.TaskId, out var existingImport, out _);
      if (existingImport == null) {
        context.Warnings.Add(NewWarning(Import.TaskId));
        return;
      }
      if (!Import.Equals(existingImport)) {
        context.Warnings.Add(ChangedWarning(Import.TaskId));
        return;
      }
    }
  }
}
