/*
 * Shared import behaviour for search set link actions, each wrapping the group of clause rows for
 * one task. PreApply removes the task's currently linked instances from the per-model instance set
 * held by BimLinkContext. Apply rebuilds the property search set from the rows, finds the matching
 * entities in the model, converts them into saved instance ids and assigns new search set links
 * unless nothing has changed. Both steps do nothing when the task id or the model name no longer
 * resolves.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;
namespace ProgrammeExport.SearchSetLinks.Action
{
  public abstract class Base : IImport
  {
    public readonly ExporterGroup Import;

    public Base(ExporterGroup import) => Import = import;


    /// <summary>
    /// Records this group as a pending change and adds its rows, as tab-separated text, to the
    /// given message list.
    /// </summary>
    protected void AddChange(ICollection<ExporterGroup> changes, ICollection<string> messages) {
      changes.Add(Import);
      messages.Add(Import.ToString());
    }

    public override void PreApply(Context context) {
      if (!TryGetTask(context, out var task) || !TryGetModel(context, out var model)) {
        return;
      }
      // The instance set is created here if it is missing; CreateBimLinks later proceeds only when
      // this set exists.
      var instanceIds = context.BimLinkContext.GetOrCreateModelInstances(model);
      if (task.HasSearchSetBimLinks) {
        var taskInstanceIds = task.SearchSetBimLinks.GetLinkedInstances(model);
        instanceIds.ExceptWith(taskInstanceIds);
      }
    }

    public override void Apply(Context context) {
      if (!TryGetTask(context, out var task) || !TryGetModel(context, out var model)) {
        return;
      }
      CreateBimLinks(context, model, out var propertySearchSet, out var saveInstanceIds);
      var taskModelName = string.Empty;
      var taskPropertySearchSet = default(PropertySearchSet);
      IReadOnlyList<int> taskInstanceIds = null;

      if (task.HasSearchSetBimLinks) {
        taskModelName = task.SearchSetBimLinks.ModelName;
        taskPropertySearchSet = task.SearchSetBimLinks.PropertySearchSet;
        taskInstanceIds = task.SearchSetBimLinks.LinkedInstances;
      }
      // The task is left as it is only when all three match; a task without search set links is
      // compared using an empty model name, a default search set and null ids.
      if (taskModelName == Import.ModelName &&
          taskPropertySearchSet.Equals(propertySearchSet) &&
          taskInstanceIds.ContentsAreEquivalent(saveInstanceIds)) {
        return;
      }
      var bimLinks = Import.CreateBimLinks(saveInstanceIds, propertySearchSet);
      context.DataController.TaskAssignSearchSetBimLinks(task.UniqueId, bimLinks);
    }


    protected void CreateBimLinks(Context context, IProjectObjectCommon model, out PropertySearchSet propertySearchSet, out List<int> saveInstanceIds) {
      // With no instance set for the model, the outputs are a default search set and null ids, and
      // these still reach the comparison and the assignment in Apply.
      if (!context.BimLinkContext.TryGetModelInstances(model, out var instanceIdsToLink)) {
        propertySearchSet = default;
        saveInstanceIds = null;
        return;
      }
      // Entities are found by running the rebuilt search set against the model's BIM properties;
      // the pooled set that holds their instance ids goes back to the pool once the saved id list
      // is built.
      propertySearchSet = Import.CreatePropertySearchSet();
      var entityIds = propertySearchSet.GetMatchingEntityIds(model.BimPropertiesHandler);
      var possibleLinkedInstanceIds = ObjectPool.AcquireSet<int>();
      model.ModelLinker.EntityIdsToInstanceIds(entityIds, possibleLinkedInstanceIds);
      saveInstanceIds = model.ModelLinker.GetSaveInstanceIds(possibleLinkedInstanceIds);
      possibleLinkedInstanceIds.Release();
    }

    protected bool TryGetTask(Context context, out ProgrammeTask task) =>
       context.Programme.TaskMap.TryGetValue(Import.TaskId, out task);


    protected bool TryGetModel(Context context, out IProjectObjectCommon model) =>
      context.Exporter.ExportReferences.ModelExists(Import.ModelName, out model);
  }
}
