/*
 * Shared import behaviour for manual BIM link actions, each wrapping one imported row for a task.
 * PreApply removes the task's currently linked instances from the per-model instance set held by
 * BimLinkContext. Apply converts the row's entity ids back into saved instance ids and assigns new
 * manual links to the task. Both steps do nothing when the task id or the model name no longer
 * resolves.
 */
using System.Collections.Generic;
using VALVIDEX.Controller;

namespace ProgrammeExport.ManualLinks.Action
{
  public abstract class Base : IImport
  {
    public readonly Exporter Import;

    public Base(Exporter import) => Import = import;


    /// <summary>
    /// Records this row as a pending change and adds its tab-separated text to the given message
    /// list, such as creations, updates or deletions.
    /// </summary>
    protected void AddChange(ICollection<Exporter> changes, ICollection<string> messages) {
      changes.Add(Import);
      messages.Add(Import.ToString());
    }

    public override void PreApply(Context context) {
      if (!TryGetTask(context, out var task) || !TryGetModel(context, out var model)) {
        return;
      }
      // The instance set is created here if it is missing, which is what later lets CreateBimLinks
      // find it through TryGetModelInstances.
      var instanceIds = context.BimLinkContext.GetOrCreateModelInstances(model);
      if (task.HasManualBimLinks) {
        var taskInstanceIds = task.ManualBimLinks.GetLinkedInstances(model);
        instanceIds.ExceptWith(taskInstanceIds);
      }
    }

    public override void Apply(Context context) {
      if (!TryGetTask(context, out var task) || !TryGetModel(context, out var model)) {
        return;
      }
      CreateBimLinks(context, model, out var saveInstanceIds);
      var taskModelName = string.Empty;
      IReadOnlyList<int> taskInstanceIds = null;
      if (task.HasManualBimLinks) {
        taskModelName = task.ManualBimLinks.ModelName;
        taskInstanceIds = task.ManualBimLinks.LinkedInstances;
      }
      // The write is skipped when the task already links the same model and the same instance ids,
      // so an unchanged row leaves the task untouched.
      if (taskModelName == Import.ModelName && taskInstanceIds.ContentsAreEquivalent(saveInstanceIds)) {
        return;
      }
      var bimLinks = Import.CreateBimLinks(saveInstanceIds);
      context.DataController.TaskAssignManualBimLinks(task.UniqueId, bimLinks);
    }


    protected void CreateBimLinks(Context context, IProjectObjectCommon model, out List<int> saveInstanceIds) {
      // With no instance set for the model, or with no entity ids, saveInstanceIds is null;
      // Exporter.CreateBimLinks then returns null, and that null is what gets assigned to the
      // task.
      if (!context.BimLinkContext.TryGetModelInstances(model, out var _) || Import.EntityIds.IsNullOrEmpty()) {
        saveInstanceIds = null;
        return;
      }
      // Entity ids are mapped through a pooled set into instance ids and then into the ids stored
      // on the task; the set goes back to the pool once that list is built.
      var possibleLinkedInstanceIds = ObjectPool.AcquireSet<int>();
      model.ModelLinker.EntityIdsToInstanceIds(Import.EntityIds, possibleLinkedInstanceIds);
      saveInstanceIds = model.ModelLinker.GetSaveInstanceIds(possibleLinkedInstanceIds);
      possibleLinkedInstanceIds.Release();
    }

    protected bool TryGetTask(Context context, out ProgrammeTask task) =>
       context.Programme.TaskMap.TryGetValue(Import.TaskId, out task);


    protected bool TryGetModel(Context context, out IProjectObjectCommon model) =>
      context.Exporter.ExportReferences.ModelExists(Import.ModelName, out model);
  }
}
