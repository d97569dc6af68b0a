/*
 * Validates an update of a task's manual links. It needs an existing export with the same task id,
 * a matching imported task, and a model with the given name, and it adds one error and stops at
 * the first missing one. Once all three pass, it is recorded as a change and an update.
 */
using System;
using Newtonsoft.Json;
using VALVIDEX;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
    public class Update : Base
    {
        public const string CName = "Update";

        public static string DoesNotExistError(int id)
        {
            return string.Format("{0} Action for TaskId({1}) does not exist yet", CName, id);
        }

        public static string UnchangedWarning(int id)
        {
            return string.Format("{0} Action for TaskId({1}) is unchanged", CName, id);
        }

        public static string MissingTaskError(int id)
        {
            return string.Format("{0} Action for TaskId({1}) cannot find target task", CName, id);
        }

        public static string MissingModelError(int id, string modelName)
        {
            return string.Format("{0} Action for TaskId({1}) cannot find target Model({2})", CName, id, modelName);
        }

        public Update(Exporter import) : base(import) { }


        public override void Validate(Context context)
        {
            var tc = context.Exporter.TaskContext;
            Exporter existingImport;
            int index;
            if (!Utils.TryFindImport(context.Exports, Import.TaskId, out existingImport, out index))
            {
                context.Errors.Add(DoesNotExistError(Import.TaskId));
                return;
            }

            Task.Exporter existingTask;
            // The index from the export lookup is overwritten here and not used afterwards.
            if(!Task.Utils.TryFindTask(tc.ImportResults, Import.TaskId, out existingTask,out index))
            {
                context.Errors.Add(MissingTaskError(Import.TaskId));
                return;
            }

            IProjectObjectCommon targetModel;
            if (!context.Exporter.ExportReferences.ModelExists(Import.ModelName, out targetModel))
            {
                context.Errors.Add(MissingModelError(Import.TaskId, Import.ModelName));
                return;
            }
            AddChange(context.Changes, context.Updates);
            // An update equal to the existing export is still kept as a change; equality only adds
            // a warning after it has been recorded.
            if (Import.Equals(existingImport))
            {
                context.Warnings.Add(UnchangedWarning(Import.TaskId));
            }
        }
    }
}
