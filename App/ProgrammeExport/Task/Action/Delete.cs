/*
 * Task action that removes an existing task. The task must be in context.Results when its row is
 * validated, and it is then taken out so later rows see it as gone.
 */
using System;
using VALVIDEX.Controller;

namespace ProgrammeExport.Task.Action
{
    public class Delete : Base
    {
        public const string CName = "Delete";
        public static string MissingTaskError(int id) => $"{CName} Action with TaskId({id}) is missing target Task";

        public Delete(Exporter import) : base(import)
        {
        }

        public override void Apply(Context context)
        {
            context.DataController.RemoveTask(new ProgrammeTaskRemoveData(Import.TaskId));
        }

        public override void ValidatePre(Context context)
        {
            Utils.TryFindTask(context.Results, Import.TaskId, out var existingTask, out var index);
            if (existingTask == null)
            {
                context.Errors.Add(MissingTaskError(Import.TaskId));
            }
            else
            {
                // After this, a later Update of the same id fails as missing, while a later Create
                // of that id passes the uniqueness check.
                context.Results.RemoveAt(index);
                context.PostChecks.Add(Import);
            }
        }

        public override void ValidatePost(Context context)
        {
            AddChange(context.Changes, context.Deletions);
        }
    }
}
