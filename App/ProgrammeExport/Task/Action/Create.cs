/*
 * Task action that adds a new task. ValidatePre checks the row against context.Results, the
 * working copy of the task list; on success it adds the row there, so later rows in the same input
 * see it. ValidatePost then checks the row's parent chain against the final Results and queues it
 * for creation.
 */
using System;
using VALVIDEX.Controller;

namespace ProgrammeExport.Task.Action
{
    public class Create : Base
    {
        public const string CName = "Create";
        public static string MissingParentError(int id) => $"{CName} Action with TaskId({id}) is missing Parent Task";
        public static string CyclicParentError(int id) => $"{CName} Action with TaskId({id}) has cyclic Parent Task";
        public static string NotUniqueError(int id) => $"{CName} Action is using a non-unique TaskId({id})";
        public static string InvalidDateError(int id, string fieldName) => $"{CName} Action with TaskId({id}) has an invalid {fieldName}";
        public static string NoDurationWarning(int id) => $"{CName} Action with TaskId({id}) has no duration. It won't be editable.";

        public Create(Exporter import) : base(import)
        {
        }

        public override void Apply(Context context)
        {
            context.DataController.CreateTask(new ProgrammeTaskCreateData(Import.ParentTaskId, Import.TaskId, Import.TaskCode, Import.Name, Import.StartDateTime, Import.FinishDateTime, Import.PdsFields),
                null, null);
        }

        public override void ValidatePre(Context context)
        {
            // Any TaskId already in Results is rejected, whether it belongs to an existing task or
            // one created by an earlier row. Two Create rows for id 7 therefore give one NotUnique
            // error, for the second row.
            Utils.TryFindTask(context.Results, Import.TaskId, out var existingTask, out var index);
            if (existingTask != null)
            {
                context.Errors.Add(NotUniqueError(Import.TaskId));
            }
            else if (Import.StartDateTime == default(DateTime))
            {
                context.Errors.Add(InvalidDateError(Import.TaskId, "StartDateTime"));
            }
            else if (Import.FinishDateTime == default(DateTime))
            {
                context.Errors.Add(InvalidDateError(Import.TaskId, "FinishDateTime"));
            }
            else
            {
                // The warning does not stop the creation.
                if (!Import.HasDuration(5d))
                {
                    context.Warnings.Add(NoDurationWarning(Import.TaskId));
                }
                context.Results.Add(Import);
                context.PostChecks.Add(Import);
            }
        }

        public override void ValidatePost(Context context)
        {
            // Runs after every row's ValidatePre, so the parent may be a task created further down
            // the input. Parents.missing and Parents.cyclic are read right after this call because
            // Traverse resets them.
            Utils.Parents.Traverse(context.Results, Import);
            if (Utils.Parents.missing)
            {
                context.Errors.Add(MissingParentError(Import.TaskId));
            }
            else if (Utils.Parents.cyclic)
            {
                context.Errors.Add(CyclicParentError(Import.TaskId));
            }
            else
            {
                AddChange(context.Changes, context.Creations);
            }
        }
    }
}
