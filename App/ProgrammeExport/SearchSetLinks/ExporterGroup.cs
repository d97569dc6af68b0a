/*
 * Gathers the clause rows of one task into a single unit for importing and exporting search set
 * links. The task, model, behaviour type, mode and action name are read from the first row, so a
 * group needs at least one row. Validate checks those values and then every clause, stopping at
 * the first error, before handing over to the action chosen by ActionName. Once validation has
 * passed, CreatePropertySearchSet rebuilds the search set that the action's Apply matches against
 * the model, and TryCreate does the reverse for export.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALVIDEX.Controller;

namespace ProgrammeExport.SearchSetLinks
{
  public class ExporterGroup : IEquatable<ExporterGroup>
  {
    public readonly List<Exporter> Exporters = new List<Exporter>();

    [NonSerialized] Action.IImport _importAction;

    /// <summary>
    /// The action is created on first access from the first row's ActionName and then kept.
    /// </summary>
    public Action.IImport ImportAction => _importAction ?? (_importAction = Action.Factory.Instantiate(ActionName, this));

    /// <summary>
    /// Every property here reads Exporters[0]; the values on later rows are never consulted.
    /// </summary>
    public string ActionName => Exporters[0].ActionName;
    public int TaskId => Exporters[0].TaskId;
    public string ModelName => Exporters[0].ModelName;
    public string BehaviourType => Exporters[0].BehaviourType;
    public string AnyOfTheseMode => Exporters[0].AnyOfTheseMode;


    public override bool Equals(object obj) => obj is ExporterGroup y && Equals(y);


    /// <summary>
    /// Rows are compared with Exporter.Equals, which looks only at clause fields, so differences in
    /// TaskName, TaskCode or ActionName do not count.
    /// </summary>
    public bool Equals(ExporterGroup other) =>
      TaskId == other.TaskId &&
      ModelName == other.ModelName &&
      BehaviourType == other.BehaviourType &&
      AnyOfTheseMode == other.AnyOfTheseMode &&
      Exporters.ContentsAreEqual(other.Exporters);


    /// <summary>
    /// The hash uses only the task, the model and the row count, so groups that differ only in
    /// clause text can share a code.
    /// </summary>
    public override int GetHashCode() {
      var codes = new HashCode();
      codes.Add(TaskId);
      codes.Add(ModelName);
      codes.Add(Exporters.Count);
      return codes.ToHashCode();
    }


    /// <summary>
    /// Produces one tab-separated line per row, in row order.
    /// </summary>
    public override string ToString() {
      using var writer = new System.IO.StringWriter();
      var formatter = new CSVWriter('\t', writer);
      WriteFields(formatter);
      return writer.ToString();
    }


    /// <summary>
    /// BehaviourType is parsed ignoring case here, as Validate accepts any case.
    /// </summary>
    public TaskSearchSetBimLinks CreateBimLinks(IReadOnlyList<int> saveInstanceIds, PropertySearchSet propertySearchSet) =>
      new TaskSearchSetBimLinks(ModelName, Enum.Parse<TaskIfcBehaviourType>(BehaviourType, true), saveInstanceIds, propertySearchSet);


    /// <summary>
    /// This relies on Validate having passed, because Enum.Parse throws on a mode or clause group
    /// it cannot read.
    /// </summary>
    public PropertySearchSet CreatePropertySearchSet() {
      var allOfThese = new List<PropertySearchClause>();
      var anyOfThese = new List<PropertySearchClause>();

      for (var i = 0; i < Exporters.Count; i++) {
        CreateAndAddClause(allOfThese, anyOfThese, Exporters[i]);
      }
      return new PropertySearchSet {
        allOfThese = allOfThese.ToArray(),
        anyOfThese = anyOfThese.ToArray(),
        anyOfTheseMode = Enum.Parse<AnyOfTheseMode>(AnyOfTheseMode, true),
      };

      static void CreateAndAddClause(List<PropertySearchClause> allOfThese, List<PropertySearchClause> anyOfThese, Exporter exporter) {
        var clause = new PropertySearchClause(exporter.PropertyName, exporter.Operator, exporter.PropertyValue);
        // Any parsed group other than AllOfThese goes into anyOfThese.
        if (Enum.Parse<SearchSetClauseGroup>(exporter.SearchSetGroup, true) == SearchSetClauseGroup.AllOfThese) {
          allOfThese.Add(clause);
        } else {
          anyOfThese.Add(clause);
        }
      }
    }


    /// <summary>
    /// Only the rows are written here, with no header row.
    /// </summary>
    public void WriteFields(IExportWriter writer) {
      for (var i = 0; i < Exporters.Count; i++) {
        Exporters[i].WriteFields(writer);
      }
    }


    public bool TryAdd(Exporter exporter) {
      // An empty group accepts any row and takes on its task id; after that it accepts only rows
      // with the same task id, so a group for task 5 refuses a row for task 6.
      if (Exporters.IsNullOrEmpty() || TaskId == exporter.TaskId) {
        Exporters.Add(exporter);
        return true;
      }
      return false;
    }


    /// <summary>
    /// clauseIndex is zero-based but shown one-based, so index 0 reads "clause 1"; group-level
    /// errors pass 0.
    /// </summary>
    public static string Error(string actionName, int taskId, string modelName, string fieldName, int clauseIndex) =>
      $"{actionName} Action for TaskId({taskId}) ModelName({modelName}) has an invalid '{fieldName}' value in clause {clauseIndex + 1}";


    public string Error(string fieldName, int clauseIndex) => Error(ActionName, TaskId, ModelName, fieldName, clauseIndex);


    public void Validate(Context context) {
      // An empty group is skipped before anything reads Exporters[0].
      if (Exporters.IsNullOrEmpty()) {
        return;
      }
      if (string.IsNullOrEmpty(ModelName)) {
        context.Errors.Add(Error("ModelName", 0));
        return;
      }
      if (!Enum.TryParse<TaskIfcBehaviourType>(BehaviourType, true, out _)) {
        context.Errors.Add(Error("BehaviourType", 0));
        return;
      }
      if (!Enum.TryParse<AnyOfTheseMode>(AnyOfTheseMode, true, out _)) {
        context.Errors.Add(Error("AnyOfTheseMode", 0));
        return;
      }
      // Rows are checked in order and the first bad field ends validation, so the action's
      // Validate runs only when every row passes.
      for (var i = 0; i < Exporters.Count; i++) {
        var clause = Exporters[i];
        if (!Enum.TryParse<SearchSetClauseGroup>(clause.SearchSetGroup, true, out _)) {
          context.Errors.Add(Error("SearchSetGroup", i));
          return;
        }
        if (string.IsNullOrEmpty(clause.PropertyName)) {
          context.Errors.Add(Error("PropertyName", i));
          return;
        }
        if (string.IsNullOrEmpty(clause.PropertyValue)) {
          context.Errors.Add(Error("PropertyValue", i));
          return;
        }
        if (!PropertySearchClause.OperatorValid(clause.Operator)) {
          context.Errors.Add(Error("Operator", i));
          return;
        }
      }
      ImportAction.Validate(context);
    }


    public ExporterGroup() { }

    public static bool TryCreate(ProgrammeTask task, out ExporterGroup group) {
      group = null;
      var searchSetLinks = task.SearchSetBimLinks;
      // Missing links, or a search set that fails Valid, gives false, so that task is left out of
      // the export.
      if (searchSetLinks == null || !searchSetLinks.PropertySearchSet.Valid()) {
        return false;
      }
      group = new ExporterGroup();
      var searchSet = searchSetLinks.PropertySearchSet;
      foreach (var clause in searchSet.allOfThese) {
        group.Exporters.Add(new Exporter(task, searchSetLinks, searchSet, SearchSetClauseGroup.AllOfThese, clause));
      }
      foreach (var clause in searchSet.anyOfThese) {
        group.Exporters.Add(new Exporter(task, searchSetLinks, searchSet, SearchSetClauseGroup.AnyOfThese, clause));
      }
      return true;
    }
  }
}
