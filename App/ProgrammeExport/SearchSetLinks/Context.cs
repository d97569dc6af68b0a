/*
 * Export and import context for search-set links. At construction it wraps each programme task
 * that ExporterGroup.TryCreate accepts in an ExporterGroup for export. Import reads the input row
 * by row into Exporter objects and packs consecutive rows into groups. ProcessImport then clears
 * the previous errors, warnings and changes and asks each group to validate itself against this
 * context. PreApply and Apply run the ImportAction of each group in Changes.
 */
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace ProgrammeExport.SearchSetLinks
{
    public class Context : IExportContext<ExporterGroup>
    {
        public string Name => "Search Sets";
        public string FileName => "searchsets";
        public ProgrammeExporter Exporter { get; }
        public VALVIDEX.Controller.Programme Programme => Exporter.Programme;
        public VALVIDEX.Controller.IProgrammeDataController DataController => Exporter.DataController;
        public BimLinkContext BimLinkContext => Exporter.BimLinkContext;
        public List<ExporterGroup> Exports { get; } = new List<ExporterGroup>();
        public List<ExporterGroup> Imports { get; } = new List<ExporterGroup>();
        public List<ExporterGroup> Changes { get; } = new List<ExporterGroup>();
        public List<string> Errors { get; } = new List<string>();
        public List<string> Warnings { get; } = new List<string>();
        public List<string> Creations { get; } = new List<string>();
        public List<string> Updates { get; } = new List<string>();
        public List<string> Deletions { get; } = new List<string>();

        public Context(ProgrammeExporter exporter)
        {
            this.Exporter = exporter;

            var programme = this.Exporter.Programme;
            // Tasks that TryCreate rejects get no export entry.
            for (int i = 0; i < programme.Tasks.Count; i++)
            {
                if (ExporterGroup.TryCreate(programme.Tasks[i], out var export))
                {
                    Exports.Add(export);
                }
            }
        }

        public void Export(IExportWriter writer)
        {
            Export(writer, Exports);
        }
        public void Import(IExportReader reader)
        {
            Import(reader, Imports, this);
            ProcessImport();
        }

        public void PreApply()
        {
            for (int i = 0; i < Changes.Count; i++)
            {
                Changes[i].ImportAction.PreApply(this);
            }
        }
        public void Apply()
        {
            for (int i = 0; i < Changes.Count; i++)
            {
                Changes[i].ImportAction.Apply(this);
            }
        }

        private void ProcessImport()
        {
            Errors.Clear();
            Warnings.Clear();
            
            Changes.Clear();
            
            // Changes was just cleared, so PreApply and Apply act only on entries added during
            // this validation pass.
            for (int i = 0; i < Imports.Count; i++)
            {
                Imports[i].Validate(this);
            }
        }

        private static void Export(IExportWriter writer,
            IList<ExporterGroup> exports)
        {
            // Writes the header row first, then one row per group.
            ProgrammeExport.SearchSetLinks.Exporter.WriteFieldNames(writer);
            for (int i = 0; i < exports.Count; i++)
            {
                exports[i].WriteFields(writer);
            }
        }
        private static void Import(IExportReader reader, IList<ExporterGroup> imports, Context context)
        {
            // Imports gets one group before any row is read, so empty input still leaves a single
            // empty group.
            imports.Clear();
            
            var group = NewGroup(imports);

            while (reader.ReadValues())
            {
                var import = new Exporter(reader);
                // A row joins the current group while TryAdd accepts it. For example, if rows 1
                // and 2 are accepted and row 3 is refused, rows 1–2 form the first group and row 3
                // opens a second one. The result of the second TryAdd is not checked.
                if (!group.TryAdd(import))
                {
                    group = NewGroup(imports);
                    group.TryAdd(import);
                }
            }
        }

        private static ExporterGroup NewGroup(IList<ExporterGroup> imports)
        {
            var group = new ExporterGroup();
            imports.Add(group);
            return group;
        }
    }
}
