/*
 * Task context: exports every programme task as an Exporter row, with extra columns for the
 * programme's PDS filter keys, and on import validates rows and applies them through the data
 * controller. Validation works on Results, a working copy of the current tasks that each row's
 * ValidatePre edits in input order. Rows that pass go to PostChecks, whose ValidatePost checks
 * parent chains against the finished Results and fills Changes. Apply sorts Changes so parents
 * come before their children, then runs each row's action.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProgrammeExport.Task
{
    public class Context : IExportContext<Exporter>
    {
        public string Name => "Tasks";
        public string FileName => "tasks";
        public ProgrammeExporter Exporter { get; }
        public VALVIDEX.Controller.Programme Programme => Exporter.Programme;
        public VALVIDEX.Controller.IProgrammeDataController DataController => Exporter.DataController;
        public BimLinkContext BimLinkContext => Exporter.BimLinkContext;
        public List<Exporter> Exports { get; }
        public string[] PdsFilterKeys { get; }
        /// <summary>
        /// Falls back to the exported tasks when no import has filled Results.
        /// </summary>
        public IList<Exporter> ImportResults => !this.Results.IsNullOrEmpty() ? this.Results : this.Exports;
        public List<Exporter> Imports { get; } = new List<Exporter>();
        public List<Exporter> Changes { get; } = new List<Exporter>();
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Creations { get; } = new List<string>();
        public List<string> Updates { get; } = new List<string>();
        public List<string> Deletions { get; } = new List<string>();
        public List<Exporter> Results { get; } = new List<Exporter>();
        public List<Exporter> PostChecks { get; } = new List<Exporter>();

        public Context(ProgrammeExporter exporter)
        {
            this.Exporter = exporter;

            var programme = this.Exporter.Programme;
            // The keys are fixed at construction, so export writes the same PDS columns for every
            // task.
            PdsFilterKeys = programme.PdsFilterValues.Keys.ToArray();

            Exports = new List<Exporter>(programme.Tasks.Count);
            for (int i = 0; i < programme.Tasks.Count; i++)
            {
                Exports.Add(new Exporter(programme.Tasks[i]));
            }
        }

        public void Export(IExportWriter writer)
        {
            Export(writer, PdsFilterKeys, Exports);
        }
        public void Import(IExportReader reader)
        {
            Import(reader, Imports);
            ProcessImport();
        }

        /// <summary>
        /// Orders changes so a task comes after any parent that is also being changed. A task is
        /// moved out once its parent no longer remains in Changes. If parents form a loop, the
        /// tasks left in the loop keep their original order at the end.
        /// </summary>
        private void SortChanges()
        {
            // Example: Changes is [A with parent B, B with parent -1]. The first pass keeps A,
            // since B is still in Changes, and moves B. The second pass moves A, giving [B, A]. A
            // task whose parent is not in Changes moves in the first pass.
            var sortedChanges = new List<Exporter>(Changes.Count);

            while (Changes.Count > 0)
            {
                int remaining = Changes.Count;
                for (int i = 0; i < Changes.Count; i++)
                {
                    var task = Changes[i];
                    if (!Utils.TryFindTask(Changes, task.ParentTaskId, out var parent, out var parentIndex))
                    {
                        sortedChanges.Add(task);
                        Changes.RemoveAt(i--);
                    }
                }
                // No task moved in this pass, so every remaining task has its parent still in
                // Changes, which can only come from a parent loop.
                if (Changes.Count == remaining)
                {
                    sortedChanges.AddRange(Changes);
                    Changes.Clear();
                }
            }

            Changes.AddRange(sortedChanges);
        }

        public void PreApply()
        {

        }
        public void Apply()
        {
            SortChanges();
            for (int i = 0; i < Changes.Count; i++)
            {
                Changes[i].ImportAction.Apply(this);
            }
        }

        private void ProcessImport()
        {
            Errors.Clear();
            Warnings.Clear();

            Results.Clear();
            // Results starts as the current tasks on every import, so validation never builds on
            // an earlier import's edits.
            Results.AddRange(Exports);

            PostChecks.Clear();
            Changes.Clear();

            for (int i = 0; i < Imports.Count; i++)
            {
                // All ValidatePre calls finish before any ValidatePost, so a parent created or
                // updated later in the input is visible when its children are checked.
                Imports[i].ImportAction.ValidatePre(this);
            }

            for (int i = 0; i < PostChecks.Count; i++)
            {
                PostChecks[i].ImportAction.ValidatePost(this);
            }
        }

        public static void Export(IExportWriter writer,
            string[] pdsFilterKeys, IList<Exporter> taskExports)
        {
            ProgrammeExport.Task.Exporter.WriteFieldNames(writer, pdsFilterKeys);
            for (int i = 0; i < taskExports.Count; i++)
            {
                taskExports[i].WriteFields(writer, pdsFilterKeys);
            }
        }
        public static void Import(IExportReader reader, IList<Exporter> taskImports)
        {
            taskImports.Clear();

            while (reader.ReadValues())
            {
                taskImports.Add(new Exporter(reader));
            }
        }
    }
}
