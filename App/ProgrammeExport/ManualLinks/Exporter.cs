/*
 * One row of the manual links file: a task's identity, its model name, its behaviour type and its
 * linked entity ids, plus the action to take on import. For export a row is built from a task; on
 * import it is read field by field through the shared ObjectFieldInspector. On import, Validate
 * checks the model name and the behaviour type and then hands over to the action chosen by
 * ActionName, which is created once and cached.
 */
using System;
using System.Collections.Generic;
using VALVIDEX.Controller;
namespace ProgrammeExport.ManualLinks
{
  public class Exporter : IEquatable<Exporter>
  {
    public static readonly ObjectFieldInspector Inspector = new ObjectFieldInspector(typeof(Exporter));

    [NonSerialized] Action.IImport _importAction;

    /// <summary>
    /// The action is created on first access from ActionName and then kept, so changing ActionName
    /// afterwards does not change the action.
    /// </summary>
    public Action.IImport ImportAction => _importAction ?? (_importAction = Action.Factory.Instantiate(ActionName, this));

    public int TaskId;
    public string TaskName;
    public string TaskCode;

    public string ModelName;
    public string BehaviourType;
    [JsonSerialiser] public HashSet<int> EntityIds;

    public string ActionName = "NONE";


    public override bool Equals(object obj) => obj is Exporter y && Equals(y);


    /// <summary>
    /// TaskName, TaskCode and ActionName play no part here, so a row whose only change is its
    /// action equals the exported row for the same task.
    /// </summary>
    public bool Equals(Exporter other) =>
      TaskId == other.TaskId &&
      ModelName == other.ModelName &&
      BehaviourType == other.BehaviourType &&
      EntityIds.ContentsAreEquivalent(other.EntityIds);


    /// <summary>
    /// The hash uses the entity id count instead of the ids themselves, so rows holding the same
    /// ids in any order, such as {3, 7} and {7, 3}, get the same code.
    /// </summary>
    public override int GetHashCode() {
      var codes = new HashCode();
      codes.Add(TaskId);
      codes.Add(ModelName);
      codes.Add(BehaviourType);
      codes.Add(EntityIds?.Count ?? 0);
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


    public TaskManualBimLinks CreateBimLinks(IReadOnlyList<int> saveInstanceIds) {
      // Null or empty instance ids give null links instead of an empty link set.
      if (!saveInstanceIds.IsNullOrEmpty()) {
        return new TaskManualBimLinks(ModelName, Enum.Parse<TaskIfcBehaviourType>(BehaviourType, true), saveInstanceIds);
      }
      return null;
    }


    public Exporter(BimLinkContext context, ProgrammeTask task, TaskManualBimLinks manualLinks) {
      TaskId = task.UniqueId;
      TaskName = task.Name;
      TaskCode = task.UniqueTaskId;

      ModelName = manualLinks.ModelName;
      BehaviourType = manualLinks.BehaviourType.ToString();
      EntityIds = new HashSet<int>();

      // If the model is not found, EntityIds stays empty and the row is exported with no ids.
      var modelQuery = context.ExportReferences.ModelExists(ModelName, out var model);
      if (modelQuery) {
        // The task's stored instance ids are mapped to runtime instance ids and then to entity
        // ids, because entity ids are what the file carries.
        var instanceIds = model.ModelLinker.GetRuntimeInstanceIds(manualLinks.LinkedInstances);
        model.ModelLinker.InstanceIdsToEntityIds(instanceIds, EntityIds);
      }
    }


    public Exporter(IExportReader reader) => reader.ApplyValues(ReadField);

    public void WriteFields(IExportWriter writer) => WriteFields(this, writer);

    public void ReadField(string key, string value) => ReadField(this, key, value);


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


    /// <summary>
    /// For example, Error("Create", 12, "M", "ModelName") gives "Create Action for TaskId(12)
    /// ModelName(M) has an invalid 'ModelName'".
    /// </summary>
    public static string Error(string actionName, int taskId, string modelName, string fieldName) =>
      $"{actionName} Action for TaskId({taskId}) ModelName({modelName}) has an invalid '{fieldName}'";


    public string Error(string fieldName) => Error(ActionName, TaskId, ModelName, fieldName);


    public void Validate(Context context) {
      // Validation stops at the first failed check, so a row gets at most one error here, and its
      // action is not validated after a failure.
      if (string.IsNullOrEmpty(ModelName)) {
        context.Errors.Add(Error("ModelName"));
        return;
      }
      // The behaviour type is accepted in any case, which matches the case-insensitive parse in
      // CreateBimLinks.
      if (!Enum.TryParse<TaskIfcBehaviourType>(BehaviourType, true, out _)) {
        context.Errors.Add(Error("BehaviourType"));
        return;
      }
      ImportAction.Validate(context);
    }
  }
}
