/*
 * Provides the no-op action. PreApply and Apply do nothing, and validation only adds warnings,
 * never errors or changes. It warns when no export exists for the task id, or when the existing
 * export does not equal the incoming one.
 */
using System;
using Newtonsoft.Json;
using VALVIDEX;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
    public class None : Base
    {
        public const string CName = "None";

        public static string NewWarning(int id)
        {
            return string.Format("{0} Action for TaskId({1}) is new", CName, id);
        }

        public static string ChangedWarning(int id)
        {
            return string.Format("{0} Action for TaskId({1}) has changes", CName, id);
        }


        public None(Exporter import) : base(import) { }

        public override void PreApply(Context context) { }

        public override void Apply(Context context) { }

        public override void Validate(Context context)
        {
            Exporter existingImport;
            int index;
            // The returned flag is not checked; a null existingImport is what marks the task as
            // new.
            Utils.TryFindImport(context.Exports, Import.TaskId, out existingImport, out index);
            if (existingImport == null)
            {
                context.Warnings.Add(NewWarning(Import.TaskId));
                return;
            }

            if (!Import.Equals(existingImport))
            {
                context.Warnings.Add(ChangedWarning(Import.TaskId));
            }
        }
    }
}
