/*
 * Keeps the app's view of the current programme in step with the programme data layer and runs the
 * create, load, refresh and remove flows started from the UI. User actions arrive through
 * BlockerData events or public calls. They are refused while the shared ProgrammeState is Loading;
 * otherwise they start coroutines that set Loading, report progress through notifications and hand
 * the programme to ProgrammeDataController. Completion comes back separately as
 * ProgrammeDataEventController events: OnProgrammeCreate completes the pending "Loading
 * Programme..." notification, rebuilds the included task and resource lists, raises the change
 * events and sets the state to Loaded. Queued file-loader jobs are drained on every update tick,
 * and Dispose detaches every handler the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALVIDEX.Controller;
using Newtonsoft.Json;
using UnityEngine;
using TELSANIA.Resources;

public class ProgrammeController : IProgrammeController, IDisposable
{
    /// <summary>
    /// Every event starts with an empty handler, so the class raises them directly without null
    /// checks even when nothing has subscribed.
    /// </summary>
    public event Action<Programme> OnProgrammeCreated = _ => { };
    public event Action<Programme, bool> OnProgrammeRemoved = (_, _) => { };
    public event Action<DateTime, DateTime> OnProgrammeDateChanged = (_, _) => { };
    public event Action<List<ProgrammeTask>> OnTasksChanged = _ => { };
    public event Action<List<ProgrammeResource>> OnResourcesChanged = _ => { };
    public event Action<List<ProgrammeCalendar>> OnCalendarsChanged = _ => { };

    public event Action<ProgrammeTask> OnActivityCreated = _ => { };
    public event Action<ProgrammeTask> OnActivityRemoved = _ => { };

    /// <summary>
    /// Tasks of the current programme that are not in its ExcludedTasks and are selectable. The
    /// list is rebuilt on creation or exclusion changes and extended one task at a time in between,
    /// and its emptiness drives ProjectTimeline.HasTimelineData.
    /// </summary>
    public List<ProgrammeTask> IncludedTasks { get; } = new();
    public List<ProgrammeResource> IncludedResources { get; } = new();

    /// <summary>
    /// Resolved against the process working directory each time it is read, so changing the current
    /// directory changes where DefaultCalendar.json is looked up.
    /// </summary>
    public static string ProgrammeDirectoryPath => Path.Combine(Environment.CurrentDirectory, "Programme");
    /// <summary>
    /// Extensions offered by the file picker for load and refresh, given without leading dots.
    /// </summary>
    private static readonly string[] ProgrammeFileExtensions = { "pp", "ifc", "mpp", "xer" };

    public readonly IProgrammeDataController ProgrammeDataController;

    public readonly IProgrammeDataEventController ProgrammeDataEventController;
    public readonly IProgrammeExportController ProgrammeExportController;
    public readonly IProjectTimeline ProjectTimeline;
    public readonly ICreateProgrammeView CreateProgrammeView;
    public readonly ICoroutineRunner CoroutineRunner;
    public readonly ProgrammeStateBlockerData BlockerData;

    /// <summary>
    /// Set when an upload or file load succeeds, and cleared by OnProgrammeCreate once the data
    /// layer reports the programme created; only the latest pending entry is kept.
    /// </summary>
    private ISubNotification _loadingSubNotification;

    public ProgrammeController(
        IProgrammeDataController programmeDataController,
        IProgrammeDataEventController programmeDataEventController,
        IProgrammeExportController programmeExportController,
        IProjectTimeline projectTimeline,
        ICoroutineRunner coroutineRunner,
        ProgrammeStateBlockerData blockerData
    )
    {
        ProgrammeDataController = programmeDataController;
        ProgrammeDataEventController = programmeDataEventController;
        ProgrammeExportController = programmeExportController;
        ProjectTimeline = projectTimeline;
        CoroutineRunner = coroutineRunner;
        BlockerData = blockerData;

        // Each subscription here has a matching unsubscription in Dispose; adding one without the
        // other leaves this instance reachable from the event source and still reacting after
        // disposal.
        ProgrammeDataEventController.OnProgrammeRemoved += ProgrammeRemoved;

        ProgrammeDataEventController.OnProgrammeCreating += OnProgrammeCreating;
        ProgrammeDataEventController.OnProgrammeCreated += OnProgrammeCreate;

        ProgrammeDataEventController.OnProgrammeTaskCreated += OnProgrammeTaskCreated;
        ProgrammeDataEventController.OnProgrammeTaskRemoved += OnProgrammeTaskRemoved;

        ProgrammeDataEventController.OnResourceCreated += OnResourceCreated;
        ProgrammeDataEventController.OnResourceRemoved += OnResourceRemoved;

        ProgrammeDataEventController.OnProgrammeExcludedResources += OnProgrammeExcludedResources;
        ProgrammeDataEventController.OnProgrammeExcludedTasks += OnProgrammeExcludedTasks;

        BlockerData.OnCreateProgramme += CreateProgramme;
        BlockerData.OnLoadProgramme += LoadProgramme;

        // Registers Update with the runner so ProgrammeFileLoader jobs are drained on its update
        // ticks.
        CoroutineRunner.AddUpdateAction(Update);
    }

    public void Dispose()
    {
        ProgrammeDataEventController.OnProgrammeRemoved -= ProgrammeRemoved;
        ProgrammeDataEventController.OnProgrammeCreating -= OnProgrammeCreating;
        ProgrammeDataEventController.OnProgrammeCreated -= OnProgrammeCreate;
        ProgrammeDataEventController.OnProgrammeTaskCreated -= OnProgrammeTaskCreated;
        ProgrammeDataEventController.OnProgrammeTaskRemoved -= OnProgrammeTaskRemoved;
        ProgrammeDataEventController.OnResourceCreated -= OnResourceCreated;
        ProgrammeDataEventController.OnResourceRemoved -= OnResourceRemoved;
        ProgrammeDataEventController.OnProgrammeExcludedResources -= OnProgrammeExcludedResources;
        ProgrammeDataEventController.OnProgrammeExcludedTasks -= OnProgrammeExcludedTasks;

        BlockerData.OnCreateProgramme -= CreateProgramme;
        BlockerData.OnLoadProgramme -= LoadProgramme;

        CoroutineRunner.RemoveUpdateAction(Update);
    }

    public void CreateProgramme()
    {
        // The same Loading guard opens every user-facing action except export and import, so a
        // second create, load, refresh or remove cannot start while one is in progress.
        if (BlockerData.ProgrammeState.Value == ProgrammeState.Loading)
            return;

        var popup = IPopupFactory<ICreateProgrammeView>.Create();
        var now = DateTime.Now;

        // Prefills the create dialog with the project name, a range from now to now plus 30 days,
        // and five tasks; confirming calls back into a CreateProgramme overload chosen by the
        // callback's delegate type.
        popup.Value = new CreateProgrammeData
        {
            Name = Injector.Resolve<IProjectController>().ProjectData.name,
            StartDate = now,
            EndDate = now.AddDays(30),
            TaskCount = 5,
            OnCreateProgramme = CreateProgramme
        };
    }

    public void LoadProgramme()
    {
        if (BlockerData.ProgrammeState.Value == ProgrammeState.Loading)
            return;

        // If the picker is dismissed without a selection, TryGetFirst returns false and nothing
        // happens.
        if (ShowFilePicker("Choose Programme", null, out var path))
            OnLoadProgramme(path);
    }

    public void RefreshProgramme()
    {
        if (BlockerData.ProgrammeState.Value == ProgrammeState.Loading)
            return;

        // The picker opens at the current programme's stored file path.
        if (ShowFilePicker("Choose Programme", ProgrammeDataController.CurrentProgramme.FilePath, out var path))
            OnRefreshProgramme(path);
    }

    public void RemoveProgramme()
    {
        if (BlockerData.ProgrammeState.Value == ProgrammeState.Loading)
            return;

        var popup = IPopupFactory<IUserInputView>.Create();

        popup.Title = "Remove Programme?";

        // Removal is delegated to the data controller; the local lists and state are reset only in
        // ProgrammeRemoved, in response to the data event controller's OnProgrammeRemoved.
        popup.AddButton("Remove", ProgrammeDataController.RemoveProgramme, canAccept: true);
        popup.AddCancelButton("Cancel");
    }

    public void ExportProgramme()
    {
        ProgrammeExportController.ExportProgramme();
    }

    public void ImportProgramme()
    {
        ProgrammeExportController.ImportProgramme();
    }

    /// <summary>
    /// Clears both included lists and broadcasts them empty, along with a fresh empty calendar
    /// list, before forwarding the removal with its refresh flag unchanged. The state then returns
    /// to None, and the timeline flag becomes false because no tasks remain.
    /// </summary>
    private void ProgrammeRemoved(Programme programme, bool isProgrammeRefresh)
    {
        IncludedTasks.Clear();
        IncludedResources.Clear();

        // IncludedTasks itself is passed, not a copy, so a listener that keeps the reference sees
        // later rebuilds in place.
        OnTasksChanged(IncludedTasks);
        OnResourcesChanged(IncludedResources);
        OnCalendarsChanged(new List<ProgrammeCalendar>());

        OnProgrammeRemoved(programme, isProgrammeRefresh);

        BlockerData.ProgrammeState.Value = ProgrammeState.None;

        RecalculateHasTimelineData();
    }

    private void Update()
    {
        // Drains the whole queue each tick in dequeue order; because the loop rechecks Count, a
        // job that enqueues another job has it run in the same tick.
        while (ProgrammeFileLoader.Jobs.Count > 0)
            ProgrammeFileLoader.Jobs.Dequeue().Invoke();
    }

    private void CreateProgramme(string name, DateTime startDate, DateTime endDate, int taskCount)
    {
        // Reads the default calendar synchronously from Programme/DefaultCalendar.json under the
        // working directory; a missing or unreadable file throws here, before any coroutine starts
        // or the state changes.
        var json = File.ReadAllText(Path.Combine(ProgrammeDirectoryPath, "DefaultCalendar.json"));
        var defaultCalendar = JsonConvert.DeserializeObject<ProgrammeCalendar>(json);
        var programme = new Programme(name, null, startDate, endDate, defaultCalendar, taskCount);

        CoroutineRunner.StartCoroutine(CreateProgrammeRoutine(name, programme));
    }

    private System.Collections.IEnumerator CreateProgrammeRoutine(string name, Programme programme)
    {
        BlockerData.ProgrammeState.Value = ProgrammeState.Loading;

        var notification = Notifications.Create($"Create Programme: {name}");
        notification.AddSubNotification("Programme Create Successful", NotificationStatus.Positive);
        var uploadingSubNotification = notification.AddSubNotification("Uploading Programme...");

        var failed = false;
        var failedResponse = "";
        // Suspends until the upload enumerator finishes; any call of the callback marks the upload
        // as failed and keeps the response text for the notification below.
        yield return ProgrammeDataController.CreateProgramme(programme, response =>
        {
            failed = true;
            failedResponse = response;
        });

        // On failure the state drops back to None here. On success it stays Loading until
        // OnProgrammeCreate sets Loaded, and the pending loading entry is stored for that handler
        // to complete.
        if (failed)
        {
            BlockerData.ProgrammeState.Value = ProgrammeState.None;
            uploadingSubNotification.Set($"Programme Upload Failed {failedResponse}", NotificationStatus.Negative);
        }
        else
        {
            uploadingSubNotification.Set("Programme Uploaded", NotificationStatus.Positive);
            CreateLoadingSubNotification(notification);
        }

        // Arms the auto-dismiss for the whole notification; OnProgrammeCreate cancels and re-arms
        // it when it completes the loading entry.
        notification.DeactivateAfterTime(false);
    }

    private bool ShowFilePicker(string title, string initialPath, out string path)
    {
        // TryGetFirst yields the first selected path and returns false when none was chosen.
        return FileBrowser.TryGetFirst(FileBrowser.ShowOpenFileDialog(title, initialPath, false, ProgrammeFileExtensions), out path);
    }

    private void OnLoadProgramme(string path)
    {
        CoroutineRunner.StartCoroutine(LoadProgrammeRoutine(path));
    }

    private System.Collections.IEnumerator LoadProgrammeRoutine(string filename)
    {
        BlockerData.ProgrammeState.Value = ProgrammeState.Loading;

        var notification = Notifications.Create($"Load Programme: {Path.GetFileName(filename)}");

        var files = ProgrammeFileLoader.Load(notification, filename);

        // Unity runs a yielded enumerator as a nested coroutine to completion, so afterwards
        // Current holds the loader's last yielded value; null is treated as a failed load.
        yield return files;

        var file = files.Current;

        if (file is null)
        {
            BlockerData.ProgrammeState.Value = ProgrammeState.None;
            notification.AddSubNotification("Programme Load Failed", NotificationStatus.Error);
        }
        else
        {
            // Not yielded: the result arrives through the OnProgrammeCreating and
            // OnProgrammeCreated events, so the state stays Loading until OnProgrammeCreate runs.
            ProgrammeDataController.CreateProgramme(file);

            CreateLoadingSubNotification(notification);
        }

        notification.DeactivateAfterTime(false);
    }

    private void OnRefreshProgramme(string path)
    {
        // Refresh goes ahead only when a current programme exists and its Created flag is false;
        // otherwise the picked path is ignored without any message.
        if (ProgrammeDataEventController.CurrentProgramme is null or { Created: true })
            return;

        CoroutineRunner.StartCoroutine(RefreshProgrammeRoutine(path));
    }

    private System.Collections.IEnumerator RefreshProgrammeRoutine(string filename)
    {
        BlockerData.ProgrammeState.Value = ProgrammeState.Loading;

        var notification = Notifications.Create($"Refresh Programme: {Path.GetFileName(filename)}");

        var files = ProgrammeFileLoader.Load(notification, filename);

        yield return files;

        var file = files.Current;

        // Failure ends the coroutine early, so the dismissal timer is armed here as well as at the
        // end.
        if (file is null)
        {
            BlockerData.ProgrammeState.Value = ProgrammeState.None;
            notification.AddSubNotification("Programme Refresh Failed", NotificationStatus.Error);
            notification.DeactivateAfterTime(false);
            yield break;
        }

        var sub = notification.AddSubNotification("Refreshing Programme...");

        var failed = false;
        var failedResponse = "";

        // Same pattern as creation: any call of the callback marks the refresh as failed and keeps
        // the response for the message.
        yield return ProgrammeDataController.RefreshProgramme(file, response =>
        {
            failed = true;
            failedResponse = response;
        });

        if (failed)
        {
            BlockerData.ProgrammeState.Value = ProgrammeState.None;
            sub.Set($"Programme Refresh Failed {failedResponse}", NotificationStatus.Negative);
        }
        else
        {
            sub.Set("Programme Refreshed", NotificationStatus.Positive);
            CreateLoadingSubNotification(notification);
        }

        notification.DeactivateAfterTime(false);
    }

    /// <summary>
    /// Overwrites any earlier pending entry; only the most recent one is completed by
    /// OnProgrammeCreate.
    /// </summary>
    private void CreateLoadingSubNotification(IRootNotification notification) =>
        _loadingSubNotification = notification.AddSubNotification("Loading Programme...");

    /// <summary>
    /// Sets Loading whenever the data layer reports a creation starting, whichever flow started it,
    /// so the guarded actions stay blocked until OnProgrammeCreate.
    /// </summary>
    private void OnProgrammeCreating(ProgrammeCreateData _)
    {
        BlockerData.ProgrammeState.Value = ProgrammeState.Loading;
    }

    private void OnProgrammeCreate(Programme programme)
    {
        if (_loadingSubNotification != null)
        {
            // Cancels the root's pending dismissal, marks the entry loaded, then arms the
            // dismissal again, so the timer restarts from this update.
            _loadingSubNotification.Root.CancelDeactivateAfterTime();
            _loadingSubNotification.Set("Programme Loaded", NotificationStatus.Positive);
            _loadingSubNotification.Root.DeactivateAfterTime(false);

            _loadingSubNotification = null;
        }

        // Subscribers to OnProgrammeCreated run before IncludedResources and IncludedTasks are
        // rebuilt, so at that point they still see the previous contents.
        OnProgrammeCreated(programme);

        var excludedResources = programme.ExcludedResources;
        IncludedResources.Clear();
        IncludedResources.EnsureCapacity(programme.Resources.Count);

        foreach (var resource in programme.Resources)
        {
            // Example: resources R1, R2 and R3, with R2's UniqueId in ExcludedResources, give
            // IncludedResources [R1, R3].
            if (!excludedResources.Contains(resource.UniqueId))
                IncludedResources.Add(resource);
        }

        // The date range is raised before resources, calendars and tasks.
        OnProgrammeDateChanged.Invoke((DateTime)programme.StartDateTime, (DateTime)programme.FinishDateTime);
        OnResourcesChanged(IncludedResources);
        OnCalendarsChanged(programme.Calendars);

        // Reuses the exclusion handler to rebuild IncludedTasks, raise OnTasksChanged and update
        // the timeline flag.
        OnProgrammeExcludedTasks(programme);

        // Loaded is set last, after every change event for the new programme has fired.
        BlockerData.ProgrammeState.Value = ProgrammeState.Loaded;
    }

    private void OnProgrammeTaskCreated(ProgrammeTask task)
    {
        // Appended as is, without the exclusion and IsSelectableTask checks that
        // OnProgrammeExcludedTasks applies, and without raising OnTasksChanged.
        IncludedTasks.Add(task);
        OnActivityCreated(task);
        RecalculateHasTimelineData();
    }

    private void OnProgrammeTaskRemoved(ProgrammeTask task)
    {
        // List.Remove deletes the first equal entry and does nothing if the task is absent;
        // OnActivityRemoved is raised either way.
        IncludedTasks.Remove(task);
        OnActivityRemoved(task);
        RecalculateHasTimelineData();
    }

    private void OnResourceCreated(ProgrammeResource resource)
    {
        // OnResourcesChanged is not raised for single additions or removals.
        IncludedResources.Add(resource);
    }

    private void OnResourceRemoved(ProgrammeResource resource)
    {
        IncludedResources.Remove(resource);
    }

    private void OnProgrammeExcludedTasks(Programme programme)
    {
        var excludedTasks = programme.ExcludedTasks;
        IncludedTasks.Clear();
        IncludedTasks.EnsureCapacity(programme.Tasks.Count);

        foreach (var task in programme.Tasks)
        {
            // A task is kept only if its UniqueId is not excluded and it is selectable. Example:
            // tasks A, B and C, where B is excluded and C is not selectable, give IncludedTasks
            // [A].
            if (!excludedTasks.Contains(task.UniqueId) && task.IsSelectableTask)
                IncludedTasks.Add(task);
        }

        OnTasksChanged(IncludedTasks);
        RecalculateHasTimelineData();
    }

    private void OnProgrammeExcludedResources(Programme programme)
    {
        var excludedResources = programme.ExcludedResources;
        // Same filtering as in OnProgrammeCreate, but without reserving capacity first.
        IncludedResources.Clear();

        foreach (var resource in programme.Resources)
        {
            if (!excludedResources.Contains(resource.UniqueId))
                IncludedResources.Add(resource);
        }

        OnResourcesChanged(IncludedResources);
    }

    private void RecalculateHasTimelineData()
    {
        // True exactly when at least one included task remains.
        ProjectTimeline.HasTimelineData.Value = !IncludedTasks.IsNullOrEmpty();
    }
}
