/*
 * Action for rows with no recognised action name. It never touches Results, PostChecks or Changes;
 * it only warns when the row's TaskId is absent from Results or its values differ from the task
 * found there.
 */
namespace ProgrammeExport.Task.Action
{
    public class None : Base
    {
        public const string CName = "None";
        public static string NewWarning(int id) => $"{CName} Action with TaskId({id}) is a new Task";
        public static string ChangedWarning(int id) => $"{CName} Action with TaskId({id}) has changes";

        public None(Exporter import) : base(import)
        {
        }

        public override void Apply(Context context)
        {

        }

        public override void ValidatePre(Context context)
        {
            Utils.TryFindTask(context.Results, Import.TaskId, out var existingTask, out var index);

            if (existingTask == null)
            {
                context.Warnings.Add(NewWarning(Import.TaskId));
            }
            else if (!Import.Equals(existingTask))
            {
                context.Warnings.Add(ChangedWarning(Import.TaskId));
            }
        }

        public override void ValidatePost(Context context)
        {

        }
    }
}
