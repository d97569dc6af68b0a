using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProgrammeExport;
using TELSANIA.Resources;
using VALVIDEX.Controller;

/// <summary>
/// Test helpers: a Mon-Fri 08:00-16:00 calendar and a linked programme built on it.
/// </summary>
static class ProgrammeFixtures
{
    /// <summary>
    /// The start of the fixture programmes. The calendar's working hours are also built as times on
    /// this day.
    /// </summary>
    public static readonly DateTime Monday = new DateTime(2026, 1, 5);

    public static ProgrammeCalendar Calendar()
    {
        // Indexed by the DayOfWeek value, from Sunday at 0 to Saturday at 6.
        var days = new Day[7];
        for (int i = 0; i < 7; i++)
        {
            var dayOfWeek = (DayOfWeek)i;
            var weekend = dayOfWeek == DayOfWeek.Saturday || dayOfWeek == DayOfWeek.Sunday;
            // A weekend day gets an empty 0-by-2 array of periods. A working day gets one start
            // and finish pair, 08:00 to 16:00.
            days[i] = new Day(dayOfWeek, weekend ? TypeOfDay.NonWorking : TypeOfDay.Working,
                weekend ? new DateTime[0, 2] : new DateTime[,] { { Monday.AddHours(8), Monday.AddHours(16) } });
        }
        // 480 minutes is the eight hours of the one working period.
        return new ProgrammeCalendar { Name = "Standard", UniqueId = 1, Days = days, MinutesPerDay = 480 };
    }

    /// <summary>A schedule file of this name and text that the user picks, in a folder of its own.</summary>
    public static string ScheduleFile(string name, string text)
    {
        // Each call makes a new temporary subfolder, so two files given the same name never
        // overwrite each other.
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, text);
        return path;
    }

    /// <summary>The CALENDAR table of a Primavera XER file: calendar 1, Monday to Friday 08:00-16:00.</summary>
    public static readonly string[] XerCalendar = { "%T\tCALENDAR", "%F\tclndr_id\tdefault_flag\tclndr_name\tday_hr_cnt\tclndr_data", "%R\t1\tY\tStandard\t8\t(0||CalendarData()((0||DaysOfWeek()("
        + string.Concat(Enumerable.Range(1, 7).Select(d => $"(0||{d}()(" + (d is 1 or 7 ? "" : "(0||0(s|08:00|f|16:00)())") + ")")) + "))))" };

    /// <summary>A Primavera XER file of the project's phases over 20 days from Monday (as a created programme of so many
    /// tasks splits them) on calendar 1, each phase the next one's predecessor.</summary>
    public static string Xer(string project, int phases)
    {
        // Used only for its task ids, names, dates and predecessor pairs. The calendar in the file
        // is the fixed XerCalendar table, calendar 1.
        var plan = new Programme(project, null, Monday, Monday.AddDays(20), Calendar(), phases);
        // The lines are joined with \n. Each table is a %T line, a %F line of field names and one
        // %R line per record. In TASKPRED, item1 is written as task_id and item2 as pred_task_id.
        // The second Prepend puts "%T TASKPRED" ahead of its "%F" line.
        return string.Join("\n", XerCalendar.Concat(new[] { "%T\tPROJECT", "%F\tproj_id\tproj_short_name", $"%R\t1\t{project}",
            "%T\tTASK", "%F\ttask_id\tclndr_id\ttask_name\ttarget_start_date\ttarget_end_date" })
            .Concat(plan.Tasks.Select(t => $"%R\t{t.UniqueId}\t1\t{t.Name}\t{t.StartDateTime.ToString("yyyy-MM-dd HH:mm")}\t{t.FinishDateTime.ToString("yyyy-MM-dd HH:mm")}"))
            .Concat(plan.TaskPredecessors.Select(l => $"%R\t{l.item1}\t{l.item2}").Prepend("%F\ttask_id\tpred_task_id").Prepend("%T\tTASKPRED")));
    }

    /// <summary>
    /// Two weeks from Monday in two phases (tasks 0 and 1), linked with the given budget rows.
    /// </summary>
    public static Programme Programme(List<ProgrammeDatabase.CostCentre> costCentres = null, List<ProgrammeDatabase.PermanentResource> permanentResources = null)
    {
        // Eleven days from Monday, split into two tasks with ids 0 and 1.
        var programme = new Programme("P", null, Monday, Monday.AddDays(11), Calendar(), 2);
        // Every other database argument is null. Only the cost centres and permanent resources can
        // be supplied, and both default to null.
        programme.SetProgrammeDatabaseData(null, null, null, costCentres, null, permanentResources);
        // Called after the database data is set, so the given budget rows are present when the
        // items are linked.
        programme.LinkProgrammeItems();
        return programme;
    }
}

/// <summary>
/// Test helper: records the task changes an import applies; the rest is not used by the export.
/// </summary>
class RecordingProgrammeDataController : IProgrammeDataController
{
    public Programme CurrentProgramme { get; set; }
    /// <summary>
    /// The recorded objects are of mixed types, so tests check each one with Assert.IsType.
    /// </summary>
    public readonly List<object> Applied = new List<object>();

    /// <summary>
    /// Records the data and returns its own UniqueId as the new task's id. Neither onSuccess nor
    /// onFailure is ever invoked.
    /// </summary>
    public int CreateTask(ProgrammeTaskCreateData data, Action<IEvent> onSuccess, Action onFailure) { Applied.Add(data); return data.UniqueId; }
    public void EditTask(ProgrammeTaskEditData editData) => Applied.Add(editData);
    public void RemoveTask(ProgrammeTaskRemoveData removeData) => Applied.Add(removeData);
    /// <summary>
    /// The task id is dropped; only the links object is recorded.
    /// </summary>
    public void TaskAssignManualBimLinks(int programmeTaskUniqueId, TaskManualBimLinks links) => Applied.Add(links);
    public void TaskAssignSearchSetBimLinks(int programmeTaskUniqueId, TaskSearchSetBimLinks links) => Applied.Add(links);

    /// <summary>
    /// Every member below throws, so an export or import that reaches any of them fails the test.
    /// </summary>
    public IEnumerator CreateProgramme(Programme programme, Action<string> onEmpty) => throw new NotSupportedException();
    public void CreateProgramme(ProgrammeFile file) => throw new NotSupportedException();
    public IEnumerator RefreshProgramme(ProgrammeFile file, Action<string> onEmpty) => throw new NotSupportedException();
    public void SetExcludedResources(HashSet<int> excludedResources) => throw new NotSupportedException();
    public void SetExcludedTasks(HashSet<int> excludedTasks) => throw new NotSupportedException();
    public void RemoveProgramme() => throw new NotSupportedException();
    public void RenameTask(ProgrammeTaskRenameData renameData) => throw new NotSupportedException();
    public void TaskAssignResources(ProgrammeTask task, List<ResourceTaskAssignment> assignments) => throw new NotSupportedException();
    public bool TaskAppendResource(ProgrammeTask task, ProgrammeResource resource, out string assignmentGuid, string workZoneGuid = null) => throw new NotSupportedException();
    public void TaskResourceAssignKeyFrames(ResourceTaskAssignment assignment, List<int> instanceIndices, List<KeyFrameSet.ChangeTracking> changeTrackings) => throw new NotSupportedException();
    public void TaskResourceAssignInstanceKeyFrames(ResourceTaskAssignment assignment, int instanceIndex, KeyFrameSet.ChangeTracking changeTracking) => throw new NotSupportedException();
    public bool CreateResource(ProgrammeResourceCreateData programmeResourceCreateData) => throw new NotSupportedException();
    public void UpdateResource(ProgrammeResourceUpdateData data) => throw new NotSupportedException();
    public void RemoveResource(ProgrammeResourceCreateData createdResource) => throw new NotSupportedException();
    public void TaskResourceRemoveInstanceKeyFrames(ResourceTaskAssignment assignment, int instanceIndex) => throw new NotSupportedException();
}

/// <summary>
/// Test helper: no models are loaded.
/// </summary>
class NoModels : IExportReferences
{
    /// <summary>
    /// Every lookup fails and sets its out value to null.
    /// </summary>
    public bool ModelExists(string modelName, out IProjectObjectCommon projectObject) { projectObject = null; return false; }
    public bool ModelHasLinkedInstances(IProjectObjectCommon projectObject, out HashSet<int> linkedInstances) { linkedInstances = null; return false; }
}

/// <summary>
/// Test helper: a loaded model whose instances map to entities through instanceEntityIds (instance
/// i belongs to entity instanceEntityIds[i]), using the project's own ModelLinkerCommon mapping.
/// </summary>
class TestModel : IProjectObjectCommon, IModelLinkerCommon
{
    /// <summary>
    /// Indexed by instance id, and each value is that instance's entity id.
    /// </summary>
    readonly List<int> InstanceEntityIds;
    public ProjectObjectData Data { get; } = new ProjectObjectData();
    public IBimPropertiesHandlerCommon BimPropertiesHandler { get; }
    public IModelLinkerCommon ModelLinker => this;

    /// <summary>
    /// For example, instanceEntityIds 0, 1, 2 give three instances, each in its own entity. With
    /// none given, the model has no instances.
    /// </summary>
    public TestModel(string modelName, IBimPropertiesHandlerCommon properties, params int[] instanceEntityIds)
    {
        Data.ModelFileName.Full = modelName;
        BimPropertiesHandler = properties;
        InstanceEntityIds = new List<int>(instanceEntityIds);
    }

    public int InstanceCount => InstanceEntityIds.Count;
    public int EntityCount => throw new NotSupportedException();
    /// <summary>
    /// An instance id outside 0 to InstanceCount - 1 throws from the list indexer.
    /// </summary>
    public int InstanceIdToEntityId(int instanceId) => InstanceEntityIds[instanceId];
    /// <summary>
    /// The three conversions pass the instance-to-entity table to the shared ModelLinkerCommon
    /// routines.
    /// </summary>
    public void InstanceIdsToEntityIds(IReadOnlyCollection<int> instanceIds, HashSet<int> entityIds) => ModelLinkerCommon.InstanceIdsToEntityIds(InstanceEntityIds, instanceIds, entityIds);
    public bool TryConvertEntityIdToInstanceIds(int entityId, ICollection<int> instanceIds) => ModelLinkerCommon.TryConvertEntityIdToInstanceIds(InstanceEntityIds, entityId, instanceIds);
    public void EntityIdsToInstanceIds(ICollection<int> entityIds, ICollection<int> instanceIds) => ModelLinkerCommon.EntityIdsToInstanceIds(InstanceEntityIds, entityIds, instanceIds);
    /// <summary>
    /// Saved and runtime instance ids are the same here. Both methods return the ids in a new list.
    /// </summary>
    public List<int> GetSaveInstanceIds(IReadOnlyCollection<int> runtimeCollection) => new List<int>(runtimeCollection);
    public List<int> GetRuntimeInstanceIds(IReadOnlyCollection<int> saveCollection) => new List<int>(saveCollection);
    /// <summary>
    /// The display and GUID members below throw, since these tests only map instances and entities.
    /// </summary>
    public void IfcGuidsToInstanceIDs(HashSet<string> ifcGuidSet, ICollection<int> instanceIds) => throw new NotSupportedException();
    public void Hide(int priority) => throw new NotSupportedException();
    public void UnHide(int priority) => throw new NotSupportedException();
    public void Dither(int priority) => throw new NotSupportedException();
    public void UnDither(int priority) => throw new NotSupportedException();
    public void SetInstancesDithered(int priority, IReadOnlyList<int> instances, bool dithered) => throw new NotSupportedException();
    public void SetInstancesShown(int priority, IReadOnlyList<int> instances, bool shown) => throw new NotSupportedException();
    public IReadOnlyList<int> GetOnInstances() => throw new NotSupportedException();
}
