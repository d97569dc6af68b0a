/*
 * Task action that edits an existing task. ValidatePre rejects a row whose TaskId is not in
 * context.Results, that matches the current task under Exporter.Equals, or whose dates are unset
 * or finish before they start. Otherwise it replaces the task in Results, so later rows and the
 * parent checks see the new values. ValidatePost checks the parent chain against the final Results
 * and queues the edit.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace ProgrammeExport.Task.Action
{
    public class Update : Base
    {
        public const string CName = "Update";
        public static string MissingTaskError(int id) => $"{CName} Action with TaskId({id}) is missing target Task";
        public static string UnchangedError(int id) => $"{CName} Action with TaskId({id}) is unchanged";
        public static string MissingParentError(int id) => $"{CName} Action with TaskId({id}) is missing Parent Task";
        public static string CyclicParentError(int id) => $"{CName} Action with TaskId({id}) has cyclic Parent Task";
        public static string InvalidDateError(int id, string fieldName) => $"{CName} Action with TaskId({id}) has an invalid {fieldName}";
        public static string NoDurationWarning(int id) => $"{CName} Action with TaskId({id}) has no duration. It won't be editable.";

        public Update(Exporter import) : base(import)
        {
        }

        public override void Apply(Context context)
        {
            context.DataController.EditTask(new ProgrammeTaskEditData(
                false, new Reference<int>(Import.ParentTaskId),
                new Reference<string>(Import.TaskCode), Import.TaskId, Import.Name,
                Import.StartDateTime, Import.FinishDateTime,
                new Reference<Dictionary<string, string>>(Import.PdsFields)));
        }

        public override void ValidatePre(Context context)
        {
            Utils.TryFindTask(context.Results, Import.TaskId, out var existingTask, out var index);

            if (existingTask == null)
            {
                context.Errors.Add(MissingTaskError(Import.TaskId));
            }
            else if (Import.Equals(existingTask))
            {
                context.Errors.Add(UnchangedError(Import.TaskId));
            }
            else if (Import.StartDateTime == default)
            {
                context.Errors.Add(InvalidDateError(Import.TaskId, "StartDateTime"));
            }
            else if (Import.FinishDateTime == default || (Import.FinishDateTime < Import.StartDateTime))
            {
                context.Errors.Add(InvalidDateError(Import.TaskId, "FinishDateTime"));
            }
            else
            {
                if (!Import.HasDuration(5d))
                {
                    context.Warnings.Add(NoDurationWarning(Import.TaskId));
                }
                // Because the row replaces the entry in place, a later Update of the same id is
                // compared against this row, not against the original task.
                context.Results[index] = Import;
                context.PostChecks.Add(Import);
            }
        }

        public override void ValidatePost(Context context)
        {
            // Same parent-chain check as in Create. It runs after all ValidatePre calls and reads
            // the shared Parents flags immediately.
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
                AddChange(context.Changes, context.Updates);
            }
        }
    }
}
