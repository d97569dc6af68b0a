/*
 * Builds the task, search-set and manual-link contexts for one programme and drives them through
 * export, import and apply. Each context holds a back reference to this object and reads the
 * programme, the data controller and the shared BimLinkContext through it. Export and Import run
 * over Contexts in list order. Apply resets the shared BimLinkContext, then runs every import
 * context's PreApply before any context's Apply, so all pre-steps finish before a change is
 * written.
 */
using System.Collections.Generic;
using VALVIDEX;
using VALVIDEX.Controller;
using ProgrammeExport.ManualLinks;
using ProgrammeExport.SearchSetLinks;
using ProgrammeExport.Task;

namespace ProgrammeExport
{
    public class ProgrammeExporter
    {
        public readonly Programme Programme;
        public readonly IProgrammeDataController DataController;
        public readonly IExportReferences ExportReferences;
        public readonly ProgrammeExport.Task.Context TaskContext;
        public readonly ProgrammeExport.SearchSetLinks.Context SearchSetContext;
        public readonly ProgrammeExport.ManualLinks.Context ManualContext;
        public readonly BimLinkContext BimLinkContext;
        public readonly List<IExportContext> Contexts;
        public readonly List<IExportContext> Imports;
        /// <summary>
        /// True when any import context reports errors.
        /// </summary>
        public bool HasErrors => !Imports.TrueForAll(x => !x.HasErrors);
        /// <summary>
        /// False when Imports is null or empty; otherwise true if any context has changes.
        /// </summary>
        public bool HasChanges => !Imports.IsNullOrEmpty() ? !Imports.TrueForAll(x => !x.HasChanges) : false;
        public ProgrammeExporter(Programme programme, IProgrammeDataController dataController, IExportReferences exportReferences)
        {
            Programme = programme;
            DataController = dataController;
            ExportReferences = exportReferences;

            this.BimLinkContext = new BimLinkContext(exportReferences);

            // Programme and DataController are assigned first because the task and search-set
            // context constructors read Exporter.Programme at once.
            TaskContext = new ProgrammeExport.Task.Context(this);
            SearchSetContext = new ProgrammeExport.SearchSetLinks.Context(this);
            ManualContext = new ProgrammeExport.ManualLinks.Context(this);

            Contexts = new List<IExportContext>
            {
                TaskContext,
                SearchSetContext,
                ManualContext,
            };

            Imports = new List<IExportContext>
            {
                TaskContext,
                SearchSetContext,
                ManualContext,
            };
        }
        public void Export(string outDataPath)
        {
            for (int i = 0; i < Contexts.Count; i++)
            {
                Contexts[i].Export(outDataPath);
            }
        }
        public bool Import(string inDataPath)
        {
            var hasValidationErrors = false;
            for (int i = 0; i < Contexts.Count; i++)
            {
                // Every context is imported even after one reports errors; the result is true if
                // any of them did.
                hasValidationErrors |= Contexts[i].Import(inDataPath);
            }
            return hasValidationErrors;
        }
        public void Apply()
        {
            // Throws before the BimLinkContext is reset or any context runs.
            if (DataController == null) throw new System.NullReferenceException(nameof(DataController));

            BimLinkContext.Reset();

            for (int i = 0; i < Imports.Count; i++)
            {
                Imports[i].PreApply();
            }

            for (int i = 0; i < Imports.Count; i++)
            {
                Imports[i].Apply();
            }
        }
    }
}
