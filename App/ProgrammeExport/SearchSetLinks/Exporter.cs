/*
 * One row of the search set links file, holding a single clause of a task's property search set
 * together with the task, model, behaviour type and any-of mode it belongs to. TryCreate turns a
 * task's search set into one row per clause, with the all-of clauses first and the any-of clauses
 * after them. Rows are written and read field by field through the shared ObjectFieldInspector,
 * and on import ExporterGroup gathers the rows of one task back together.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
namespace ProgrammeExport.SearchSetLinks
{
  public class Exporter : IEquatable<Exporter>
  {
    public static readonly ObjectFieldInspector Inspector = new ObjectFieldInspector(typeof(Exporter));
    /// <summary>
    /// This is the default action text for exported rows, which Factory maps to None.
    /// </summary>
    public string ActionName = "NONE";

    public int TaskId;
    public string TaskName;
    public string TaskCode;

    public string ModelName;
    public string BehaviourType;
    public string AnyOfTheseMode;
    public string SearchSetGroup;
    public string PropertyName;
    public string Operator;
    public string PropertyValue;


    public override bool Equals(object obj) => obj is Exporter y && Equals(y);


    /// <summary>
    /// Only the clause fields are compared; the task, model, behaviour and mode are compared once
    /// per group in ExporterGroup.Equals.
    /// </summary>
    public bool Equals(Exporter other) =>
      SearchSetGroup == other.SearchSetGroup &&
      PropertyName == other.PropertyName &&
      Operator == other.Operator &&
      PropertyValue == other.PropertyValue;


    public override int GetHashCode() {
      var codes = new HashCode();
      codes.Add(TaskId);
      codes.Add(ModelName);
      codes.Add(BehaviourType);
      codes.Add(AnyOfTheseMode);
      codes.Add(SearchSetGroup);
      codes.Add(PropertyName);
      codes.Add(Operator);
      codes.Add(PropertyValue);
      return codes.ToHashCode();
    }


    /// <summary>
    /// Renders the row as one tab-separated line of its fields, ending with a line break, for use
    /// in messages.
    /// </summary>
    public override string ToString() {
      using var writer = new System.IO.StringWriter();
      var formatter = new CSVWriter('\t', writer);
      WriteFields(this, formatter);
      return writer.ToString();
    }


    /// <summary>
    /// The group-level values are copied onto every clause row, so a search set with three clauses
    /// writes the model name three times.
    /// </summary>
    public Exporter(ProgrammeTask task, TaskSearchSetBimLinks searchSetLinks, PropertySearchSet searchSet, SearchSetClauseGroup searchSetGroup, PropertySearchClause clause) {
      TaskId = task.UniqueId;
      TaskName = task.Name;
      TaskCode = task.UniqueTaskId;

      ModelName = searchSetLinks.ModelName;
      BehaviourType = searchSetLinks.BehaviourType.ToString();
      AnyOfTheseMode = searchSet.anyOfTheseMode.ToString();
      // The clause group is stored as the enum's name, which ExporterGroup parses back
      // case-insensitively.
      SearchSetGroup = searchSetGroup.ToString();
      PropertyName = clause.PropertyName;
      Operator = clause.Operator;
      PropertyValue = clause.PropertyValue;
    }


    public Exporter(IExportReader reader) => reader.ApplyValues(ReadField);

    public void WriteFields(IExportWriter writer) => WriteFields(this, writer);

    public void ReadField(string key, string value) => ReadField(this, key, value);


    /// <summary>
    /// When the task has no search set links, this returns false with null rows; a search set with
    /// no clauses returns true with an empty list.
    /// </summary>
    public static bool TryCreate(ProgrammeTask task, out List<Exporter> exporters) {
      exporters = null;
      if (!task.HasSearchSetBimLinks) {
        return false;
      }
      exporters = new List<Exporter>();
      var searchSetLinks = task.SearchSetBimLinks;
      var searchSet = searchSetLinks.PropertySearchSet;
      foreach (var clause in searchSet.allOfThese) {
        exporters.Add(new Exporter(task, searchSetLinks, searchSet, SearchSetClauseGroup.AllOfThese, clause));
      }
      foreach (var clause in searchSet.anyOfThese) {
        exporters.Add(new Exporter(task, searchSetLinks, searchSet, SearchSetClauseGroup.AnyOfThese, clause));
      }
      return true;
    }


    public static void WriteFieldNames(IExportWriter writer) {
      Inspector.WriteFieldNames(writer);
      writer.WriteLine();
    }

    public static void WriteFields(Exporter exporter, IExportWriter writer) {
      Inspector.WriteFields(exporter, writer);
      writer.WriteLine();
    }

    public static void ReadField(Exporter exporter, string key, string value) =>
      Inspector.ReadField(key, value, exporter);
  }
}
