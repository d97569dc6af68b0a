/*
 * Tests of the notifications feature, from its controllers to the running program. Two small stubs
 * stand in for the list view and the status icon. The controllers push state into these stubs, so
 * the first two tests can check the pushed state directly. The other tests start the whole program
 * headlessly through ProgramRun. They check the project scene's jobs list, its scrolling and where
 * clicks land, and close the run in a finally block so the next test starts clean. The last test
 * checks that a destroyed toast view stops listening to the mute setting. Notifications.Create
 * adds jobs to a registry that later tests can still see. The first test changes the static
 * Notification.DeactivateDelay and puts it back before it ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>The notifications view lists running and finished jobs with their status.</summary>
public class NotificationsTests
{
    /// <summary>
    /// Test view that records, rather than draws, what NotificationsViewController gives it. It is
    /// a MonoBehaviour so it can sit on a real GameObject.
    /// </summary>
    class View : MonoBehaviour, INotificationsView
    {
        /// <summary>
        /// The last list passed to SetContent. Each call replaces it, and it is null until the
        /// controller first fills the view.
        /// </summary>
        public IReadOnlyList<IRootNotification> Shown;
        public bool AllJobsToggle;
        /// <summary>
        /// The test runs whatever was queued here to simulate the view being shown. Its GameObject
        /// stays inactive, so Unity never does this itself.
        /// </summary>
        public OnceOffAction CallWhenEnabled { get; } = new OnceOffAction();
        /// <summary>
        /// Starts with an empty handler so ToggleAllJobs can raise the event even when nothing has
        /// subscribed.
        /// </summary>
        public event Action<bool> OnShowAllJobsToggled = delegate { };
        public void SetContent(IReadOnlyList<IRootNotification> notifications) => Shown = notifications;
        /// <summary>
        /// Records the toggle state without raising OnShowAllJobsToggled, so a state set by the
        /// controller is not reported back to it.
        /// </summary>
        public void SetAllJobsToggleWithoutNotify(bool isOn) => AllJobsToggle = isOn;
        /// <summary>
        /// Raises the event a user's click on the all-jobs toggle would raise.
        /// </summary>
        public void ToggleAllJobs(bool isOn) => OnShowAllJobsToggled(isOn);
    }

    [Fact]
    public void ViewListsActiveJobsWithTheirStepsAndAllJobsOnRequest()
    {
        var gameObject = new GameObject("notifications");
        // Kept inactive so Unity sends no enable callbacks; the test decides when the view counts
        // as shown.
        gameObject.SetActive(false);
        var view = gameObject.AddComponent<View>();
        var controller = new NotificationsViewController(view);
        // DeactivateDelay is static and shared, so its value is saved here and restored in
        // finally.
        var delay = Notification.DeactivateDelay;
        try
        {
            var running = Notifications.Create("Loading BIMs", NotificationStatus.Loading);
            var step = running.AddSubNotification("Downloading");
            var finished = Notifications.Create("Publish view");
            finished.Set("Publish view", NotificationStatus.Success);
            // A zero delay lets the deactivation take hold before the view is refreshed. clear:
            // false keeps the job in the list of all jobs.
            Notification.DeactivateDelay = TimeSpan.Zero;
            finished.DeactivateAfterTime(clear: false);
            // Changed after the other setup, so the refresh below must show the step's latest
            // status.
            step.Set("Downloaded", NotificationStatus.Completed);

            // The hidden view is filled when it is shown.
            view.CallWhenEnabled.InvokeAndClear();
            // By default only active jobs are listed: the running job is shown and the deactivated
            // one is not.
            Assert.Contains(running, view.Shown);
            Assert.DoesNotContain(finished, view.Shown);
            Assert.Equal(NotificationStatus.Completed, Assert.Single(running.SubNotifications).Status);
            // A step's Root leads back to the job it was added to.
            Assert.Same(running, step.Root);

            // The toggle's event reaches the controller; the next time the view is shown it lists
            // inactive jobs as well.
            view.ToggleAllJobs(true);
            view.CallWhenEnabled.InvokeAndClear();
            Assert.Contains(finished, view.Shown);
            Assert.Equal(NotificationStatus.Success, finished.Status);

            // A job deactivated with clear leaves even the list of all jobs.
            running.DeactivateAfterTime();
            view.CallWhenEnabled.InvokeAndClear();
            Assert.DoesNotContain(running, view.Shown);
        }
        finally
        {
            Notification.DeactivateDelay = delay;
            // Disposed in finally so the controller is released even when an assertion throws.
            controller.Dispose();
        }
    }

    /// <summary>
    /// Test icon that only stores the loading flag the controller sets.
    /// </summary>
    class Icon : INotificationIconView { public bool IsLoading { get; set; } }

    [Fact]
    public void TheIconShowsLoadingWhileAnActiveJobOrOneOfItsStepsLoads()
    {
        // The scene's instance releases the jobs listed so far.
        new Notifications().Dispose();
        var icon = new Icon();
        // using var disposes the controller when the test method returns.
        using var controller = new NotificationIconController(icon);

        // Created without a status, the job is not loading, as the next assertion checks.
        var job = Notifications.Create("Loading BIMs");
        Assert.False(icon.IsLoading);
        // A loading step alone is enough to make the icon show loading.
        var step = job.AddSubNotification("Downloading", NotificationStatus.Loading);
        Assert.True(icon.IsLoading);
        step.Set("Downloaded", NotificationStatus.Completed);
        Assert.False(icon.IsLoading);
        // The job's own Loading status also turns the icon on.
        job.Set("Loading BIMs", NotificationStatus.Loading);
        Assert.True(icon.IsLoading);
        // Once the job is inactive, the icon stops showing loading even though the job's status is
        // still Loading.
        job.IsActive = false;
        Assert.False(icon.IsLoading);
    }

    /// <summary>The project scene's notifications list shows its jobs as they run: a placed model's load with its steps.</summary>
    [Fact]
    public void TheProjectScenesListShowsAPlacedModelsLoadWithItsSteps()
    {
        const string email = "h29.notifications@example.com";
        try
        {
            // The tenant, the project and a placed model are created before the project opens, so
            // the model loads as a job when the scene starts.
            var tenantId = ProgramRun.CreateTenant(email, "h29 Notifications");
            var projectGuid = ProgramRun.CreateProject(email, tenantId, "h29 Lock");
            var guid = ProgramRun.PlaceModel(email, tenantId, projectGuid, "Tower.trb");
            ProgramRun.OpenProject(email, tenantId, "h29 Lock");
            // The list of job row components, taken once; the predicate below reads it again on
            // each poll.
            var jobs = Object.FindObjectOfType<NotificationsView>().Jobs.Items;
            // Polls the headless player until an active row named after the model has a step row
            // that reads Loaded Model.
            Assert.True(HeadlessPlayer.RunUntil(() => jobs.Any(j => j.gameObject.activeSelf && j.Text.text == "Tower.trb"
                && j.GetComponentsInChildren<NotificationsViewJobSubItem>().Any(s => s.Text.text == "Loaded Model")), 1000, 10));
        }
        finally { ProgramRun.Close(); }
    }

    /// <summary>With all jobs shown and one expanded, a click at a row's arrow below the jobs' viewport (below
    /// the window, over the scene view) reaches the scene, which lets the selection go; scrolled in, the arrow takes its click.</summary>
    [Fact]
    public void ARowPastTheJobsViewportLeavesItsClickToTheSceneUntilScrolledIn()
    {
        const string email = "h59g.notifications@example.com";
        try
        {
            var tenantId = ProgramRun.CreateTenant(email, "h59g Notifications");
            var projectGuid = ProgramRun.CreateProject(email, tenantId, "h59g Weir");
            // Places three models, which gives the list at least three job rows that can have an
            // arrow.
            var guids = new[] { "Pier.trb", "Quay.trb", "Weir.trb" }.Select(f => ProgramRun.PlaceModel(email, tenantId, projectGuid, f)).ToArray();
            ProgramRun.OpenProject(email, tenantId, "h59g Weir");
            // Waits for each model in turn and keeps the last one, to be selected later.
            var model = guids.Select(ProgramRun.WaitForModel).Last();
            var view = Object.FindObjectOfType<NotificationsView>();
            ProgramRun.ClickAt(view.AllJobsToggle);
            // Runs one frame so the rows laid out for all jobs are in place before they are
            // gathered.
            ProgramRun.Command($"frames 1");
            // Collects the expand arrows of the visible rows that show one; the order follows the
            // list's items.
            var arrows = view.Jobs.Items.Where(j => j.gameObject.activeInHierarchy && j.ToggleDropdown.IsToggleVisible).Select(j => j.ToggleDropdown.Toggle).ToArray();
            ProgramRun.ClickAt(arrows[0]);
            // Picks the first arrow whose world rect lies wholly below y = 240.
            var below = arrows.First(a => ((RectTransform)a.transform).GetWorldRect().yMax < 240);
            // A selection is made first, so the click that reaches the scene can be seen to clear
            // it.
            Injector.Resolve<IProjectObjectSelection>().ApplySelection(SelectionType.Set, model);
            ProgramRun.ClickAt(below);
            // The first arrow stays expanded, the lower arrow is not toggled, and the selection is
            // empty.
            Assert.Equal((true, false, 0), (arrows[0].isOn, below.isOn, Injector.Resolve<ISelection>().Count()));
            ProgramRun.Command($"scroll 665 300 -100");
            // After the scroll, the same arrow is clicked again.
            ProgramRun.ClickAt(below);
            Assert.True(below.isOn);
        }
        finally { ProgramRun.Close(); }
    }

    /// <summary>With more jobs than the jobs' placeholder content held (the user's files imported at once, an upload
    /// each), each row keeps its height and a wheel over the list scrolls it to its last row.</summary>
    [Fact]
    public void ManyJobsKeepTheirRowsHeightAndAWheelOverTheListReachesTheLast()
    {
        const string email = "h65a.notifications@example.com";
        try
        {
            var tenantId = ProgramRun.CreateTenant(email, "h65a Notifications");
            ProgramRun.CreateProject(email, tenantId, "h65a Dock");
            ProgramRun.OpenProject(email, tenantId, "h65a Dock");
            var view = Object.FindObjectOfType<NotificationsView>();
            ProgramRun.ClickAt(view.AllJobsToggle);
            var folder = System.IO.Directory.CreateTempSubdirectory().FullName;
            // Range(10, 32) names 32 files, Part 10 to Part 41, each with a two-digit number.
            var paths = Enumerable.Range(10, 32).Select(i => System.IO.Path.Combine(folder, $"Part {i}.glb")).ToArray();
            foreach (var path in paths) System.IO.File.WriteAllText(path, "glTF");
            // Hands all 32 paths, each in quotes, to the run's answer command before the click
            // that imports them.
            ProgramRun.Command($"answer \"{string.Join("\" \"", paths)}\"");
            ProgramRun.ClickAt(Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "LocalImportMenu").Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == "Import BIM").Button);
            NotificationsViewJobItem[] rows = null;
            // Waits until exactly 32 active rows read Uploaded…, and keeps those rows for the
            // checks below.
            Assert.True(HeadlessPlayer.RunUntil(() => (rows = view.Jobs.Items.Where(j => j.gameObject.activeInHierarchy && j.Text.text.StartsWith("Uploaded")).ToArray()).Length == 32, 1000, 10));
            var viewport = view.Jobs.ScrollRect.viewport.GetWorldRect();
            // Scrolls once over the viewport's centre.
            ProgramRun.Command($"scroll {viewport.center.x} {viewport.center.y} -1000");
            // Assert.Equal with precision 1 compares each row's height to 10, rounded to one
            // decimal place.
            Assert.All(rows, r => Assert.Equal(10, ((RectTransform)r.transform).rect.height, 1));
            var last = ((RectTransform)rows.Last().transform).GetWorldRect();
            // Rect.Contains treats the max edge as outside, so the corner is pulled in by 0.01 to
            // let a row that ends exactly at the viewport's edge pass.
            Assert.True(viewport.Contains(last.min) && viewport.Contains(last.max - Vector2.one * 0.01f), $"{last} {viewport}");
        }
        finally { ProgramRun.Close(); }
    }

    /// <summary>A toast view destroyed with its scene no longer listens to the mute setting, which outlives it:
    /// muting afterwards reaches no destroyed view.</summary>
    [Fact]
    public void ADestroyedToastViewNoLongerListensToTheMuteSetting()
    {
        var toast = new Toast();
        var container = new Zenject.DiContainer();
        // The toast instance is bound in its own container so the view's injection receives the
        // same IsMuted value the test inspects.
        container.Bind<IToast>().FromInstance(toast);
        var gameObject = new GameObject("toasts", typeof(RectTransform));
        // Inactive until injected, so the view's enable code runs only after its dependencies are
        // in place.
        gameObject.SetActive(false);
        try
        {
            var view = gameObject.AddComponent<ToastView>();
            container.InjectGameObject(gameObject);
            gameObject.SetActive(true);
            // Destroyed while active, as it would be when its scene unloads.
            Object.DestroyImmediate(gameObject);

            // Reads the private OnValueChangedTo delegate through reflection. It is null when
            // nothing listens.
            var listeners = (Delegate)typeof(EventfulValue<bool>).GetField("OnValueChangedTo", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(toast.IsMuted);
            // An absent delegate is treated as an empty invocation list; no handler may belong to
            // the destroyed view.
            Assert.DoesNotContain(listeners?.GetInvocationList() ?? Array.Empty<Delegate>(), d => ReferenceEquals(d.Target, view));
        }
        finally
        {
            if (gameObject != null) Object.DestroyImmediate(gameObject);
            toast.Dispose();
        }
    }
}
