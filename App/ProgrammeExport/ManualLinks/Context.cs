/*
 * Drives the manual links export and import for one ProgrammeExporter. The constructor collects
 * one Exporter for each task that has manual links, and Export writes a header row followed by
 * those rows. Import reads every row into Imports and validates each one, and that validation
 * fills Errors, Warnings and Changes through each row's action. PreApply and Apply then run only
 * over Changes, each in its own loop over every change.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks
{
  public class Context : IExportContext<Exporter>
  {
    public string Name => "Manual Links";
    public string FileName => "manualsets";

    public ProgrammeExporter Exporter { get; }
    public Programme Programme => Exporter.Programme;
    public IProgrammeDataController DataController => Exporter.DataController;
    public BimLinkContext BimLinkContext => Exporter.BimLinkContext;

    public List<Exporter> Exports { get; } = new List<Exporter>();
    public List<Exporter> Imports { get; } = new List<Exporter>();

    public List<Exporter> Changes { get; } = new List<Exporter>();
    public List<string> Errors { get; } = new List<string>();
    public List<string> Warnings { get; } = new List<string>();

    public List<string> Creations { get; } = new List<string>();
    public List<string> Updates { get; } = new List<string>();
    public List<string> Deletions { get; } = new List<string>();


    public Context(ProgrammeExporter exporter) {
      Exporter = exporter;
      var programme = Exporter.Programme;
      for (var i = 0; i < programme.Tasks.Count; i++) {
        if (Utils.TryCreate(BimLinkContext, programme.Tasks[i], out var exporters)) {
          Exports.Add(exporters);
        }
      }
    }


    public void Export(IExportWriter writer) => Export(writer, Exports);

    public void Import(IExportReader reader) {
      Import(reader, Imports, this);
      // Validation runs straight after reading, so Changes reflects only the rows that were just
      // read.
      ProcessImport();
    }

    public void PreApply() {
      for (var i = 0; i < Changes.Count; i++) {
        Changes[i].ImportAction.PreApply(this);
      }
    }

    public void Apply() {
      for (var i = 0; i < Changes.Count; i++) {
        Changes[i].ImportAction.Apply(this);
      }
    }


    void ProcessImport() {
      // These lists are cleared before validating so that messages and changes from an earlier
      // import do not carry over.
      Errors.Clear();
      Warnings.Clear();
      Changes.Clear();
      for (var i = 0; i < Imports.Count; i++) {
        Imports[i].Validate(this);
      }
    }


    static void Export(IExportWriter writer, IList<Exporter> exports) {
      ProgrammeExport.ManualLinks.Exporter.WriteFieldNames(writer);
      for (var i = 0; i < exports.Count; i++) {
        exports[i].WriteFields(writer);
      }
    }

    static void Import(IExportReader reader, IList<Exporter> imports, Context context) {
      // Each call to ReadValues that returns true yields one row; the list is emptied first, so a
      // second import replaces the first.
      imports.Clear();
      while (reader.ReadValues()) {
        imports.Add(new Exporter(reader));
      }
    }
  }
}
