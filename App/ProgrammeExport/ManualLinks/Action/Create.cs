/*
 * Validates a request to create manual links for a task. It rejects the request if an export
 * already exists for the task id, if no imported task matches the id, or if the named model cannot
 * be found. It records one error and stops at the first failed check. Only when all three checks
 * pass does it register itself as a change and a creation.
 */
using System;
using Newtonsoft.Json;
using VALVIDEX;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
    public class Create : Base
    {
        public const string CName = "Create";

        public static string AlreadyExistsError(int id)
        {
            return string.Format("{0} Action for TaskId({1}) already exists", CName, id);
        }
        public static string MissingTaskError(int id)
        {
            return string.Format("{0} Action for TaskId({1}) cannot find target task", CName, id);
        }

        public static string MissingModelError(int id, string modelName)
        {
            return string.Format("{0} Action for TaskId({1}) cannot find target Model({2})", CName, id, modelName);
        }
      
        public Create(Exporter import) : base(import) { }

        public override void Validate(Context context)
        {
            var tc = context.Exporter.TaskContext;
            Exporter existingImport;
            int index;
            if (Utils.TryFindImport(context.Exports, Import.TaskId, out existingImport, out index))
            {
                context.Errors.Add(AlreadyExistsError(Import.TaskId));
                return;
            }

            Task.Exporter existingTask;
            // The task is looked up in the task import results, not in the manual-link exports
            // searched above, and index is simply overwritten.
            if (!Task.Utils.TryFindTask(tc.ImportResults, Import.TaskId, out existingTask, out index))
            {
                context.Errors.Add(MissingTaskError(Import.TaskId));
                return;
            }

            IProjectObjectCommon targetModel;
            if(!context.Exporter.ExportReferences.ModelExists(Import.ModelName,out targetModel))
            {
                context.Errors.Add(MissingModelError(Import.TaskId,Import.ModelName));
                return;
            }

            AddChange(context.Changes, context.Creations);
        }
    }
}
