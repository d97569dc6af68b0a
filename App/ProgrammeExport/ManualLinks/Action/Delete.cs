/*
 * Removes a task's manual links. Validation needs an existing export with the same task id;
 * otherwise it adds an error and registers nothing. When applied, it looks up the task and assigns
 * null links to its unique id, skipping silently if the task is not found.
 */
using System;
using Newtonsoft.Json;
using VALVIDEX;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
    public class Delete : Base
    {
        public const string CName = "Delete";

        public static string DoesNotExistError(int id)
        {
            return string.Format("{0} Action for TaskId({1}) does not exist yet", CName, id);
        }


        public Delete(Exporter import) : base(import) { }

        public override void Apply(Context context)
        {
            ProgrammeTask pt;
            if (TryGetTask(context, out pt))
            {
                context.DataController.TaskAssignManualBimLinks(pt.UniqueId, null);
            }
        }

        public override void Validate(Context context)
        {
            Exporter existingImport;
            int index;
            if (!Utils.TryFindImport(context.Exports, Import.TaskId, out existingImport, out index))
            {
                context.Errors.Add(DoesNotExistError(Import.TaskId));
                return;
            }

            // Unlike Create and Update, no task or model lookup is made before the deletion is
            // recorded.
            AddChange(context.Changes, context.Deletions);
        }
    }
}
