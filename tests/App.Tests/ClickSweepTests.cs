using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Every active, interactable part of each scene the start builds takes a click at its own point: what the event
/// system's raycast hits at the centre of its rect (as `click X Y` finds it) is the part or its child. One case per scene;
/// one scene alone: --filter "DisplayName~ClickSweepTests&amp;DisplayName~ProjectScene".
/// </summary>
public class ClickSweepTests : IDisposable
{
    public void Dispose() => ProgramRun.Close();

    [Theory]
    [InlineData("LoginMenu"), InlineData("ProjectMenu"), InlineData("ProjectScene"), InlineData("TestingScene"), InlineData("DemoMenu")]
    public void EveryPartTakesAClickAtItsOwnPoint(string scene)
    {
        var sweeps = new List<(string view, string missed)>();
        void Sweep(string view, Transform within = null) => sweeps.Add((view, ClickSweep.Sweep(within)));
        var email = $"h56.sweep.{scene.ToLowerInvariant()}@example.com";
        switch (scene)
        {
            case "LoginMenu":
                ProgramRun.Start();
                Sweep("Login menu");
                foreach (var line in new[] { "click ClearDataButton", "frames 1" }) ProgramRun.Command($"{line}");
                Sweep("Login menu, Clear Data popup open", ClickSweep.Window(ProgramRun.Popup("Clear Data")));
                break;
            case "ProjectMenu":
                // A new user's first start: the menu asks for a tenant, then lists the tenant's project.
                ProgramRun.CreateProject(email, ProgramRun.CreateTenant(email, $"h56 {scene}"), "h56 Quay");
                ProgramRun.SignIn(email).ContinueButton.onClick.Invoke();
                UserInputView popup = null;
                Assert.True(HeadlessPlayer.RunUntil(() => (popup = ProgramRun.Popup("No active tenant")) != null, 1000, 10));
                Sweep("Project menu, \"No active tenant\" popup", ClickSweep.Window(popup));
                popup.Fields.OfType<Deets.IDropdownFieldView>().Single().Value = 0;
                popup.AcceptButton.Click();
                var menu = Object.FindObjectOfType<ProjectMenuView>();
                Assert.True(HeadlessPlayer.RunUntil(() => menu.ProjectItemsList.RowCount == 1, 1000, 10));
                foreach (var tab in new[] { "CreateContentToggle", "LoadContentToggle", "UsersContentToggle", "DeleteContentToggle", "RenameContentToggle", "CloneContentToggle" })
                {
                    ProgramRun.Command($"choose {tab} 1");
                    Sweep($"Project menu, {tab.Replace("ContentToggle", "")} tab");
                }
                // A Load from the menu shows the loading screen, swept once the project can be used.
                foreach (var line in new[] { "choose LoadContentToggle 1", "click 200 382", "click LoadProjectButton" }) ProgramRun.Command($"{line}");
                var screen = (ProjectLoadingScreenView)IProjectLoadingScreenView.Current;
                Assert.True(HeadlessPlayer.RunUntil(() => screen.TryGetData(out var loading) && loading.CanContinue.Value, 3000, 10));
                Sweep("Project menu, a Load's loading screen", screen.transform);
                break;
            case "ProjectScene":
                var tenantId = ProgramRun.CreateTenant(email, $"h56 {scene}");
                ProgramRun.CreateProject(email, tenantId, "h56 Pier");
                ResourceJobsTests.PublishLibrary();
                ProgramRun.OpenProject(email, tenantId, "h56 Pier");
                Sweep("Project scene, a project opened");
                // Each list window shown by a click at its toggle.
                foreach (var toggle in Object.FindObjectsOfType<TabbedWindowToggle>())
                {
                    if (!toggle.GetComponent<Toggle>().isOn) ProgramRun.Command($"click {ClickSweep.Path(toggle.transform)}");
                    Sweep($"Project scene, {toggle.WindowToTab.name} shown by its toggle", toggle.WindowToTab.transform);
                    if (!toggle.WindowToTab.activeInHierarchy) sweeps.Add(($"Project scene, {toggle.name} clicked", $"  {toggle.WindowToTab.name} is not shown\n"));
                }
                // The preferences and folder locations popups (and the sky's), each opened by its toggle and closed at its blocker.
                foreach (var (toggle, view) in new (string, Type)[] { ("PreferencesPopup", typeof(PreferencesView)), ("FolderLocationPopup", typeof(FolderLocationView)), ("SkyboxViewToggle", typeof(VALVIDEX.SkyboxView)) })
                {
                    foreach (var line in new[] { $"click {toggle}/Toggle", "frames 1" }) ProgramRun.Command($"{line}");
                    var open = Object.FindObjectOfType(view) as Component;
                    Assert.True(open != null, toggle);
                    Sweep($"Project scene, {toggle} open", ClickSweep.Window(open));
                    foreach (var line in new[] { "click 1 1", "frames 1" }) ProgramRun.Command($"{line}");
                }
                ProgramRun.Command($"click CreateProgrammeButton");
                CreateProgrammeView create = null;
                Assert.True(HeadlessPlayer.RunUntil(() => (create = Object.FindObjectOfType<CreateProgrammeView>()) != null, 1000, 10));
                Sweep("Project scene, create-programme popup open", ClickSweep.Window(create));
                // The programme of the popup, the Gantt laid out a row per task with task editing on.
                create.TasksInput.text = "5";
                create.AcceptButton.onClick.Invoke();
                var mode = Object.FindObjectOfType<TaskTimelineModeView>();
                Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProgrammeController>().IncludedTasks.Count == 5, 1000, 10));
                mode.LayoutModeToggle.isOn = false;
                Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<TaskTimelineLabelsView>().TaskTimelineRows.AllRows.Count == 5, 1000, 10));
                Sweep("Project scene, the Gantt a row per task");
                mode.EditTasksToggle.isOn = true;
                Assert.NotNull(Object.FindObjectOfType<TaskCreationTrack>());
                Sweep("Project scene, the Gantt with task editing on");
                mode.EditTasksToggle.isOn = false;
                // A library resource double clicked into the project, its row clicked: the inspector shows it, its collapsible rows opened.
                ProgramRun.ClickRow(ViewStateTests.Window<LibraryResourcesMenuInstaller>(), "k13b Crane", 2);
                ProgramRun.ClickRow(ViewStateTests.Window<ProjectResourcesMenuInstaller>(), "k13b Crane");
                var inspector = InspectorTests.SelectionInspector();
                Deets.HeaderFieldView[] headers = null;
                Assert.True(HeadlessPlayer.RunUntil(() => (headers = inspector.GetComponentsInChildren<Deets.HeaderFieldView>().Where(h => h.Label?.Text is "Allocation" or "Zones" or "Mobilization Dates" or "Layout").ToArray()).Length == 4, 1000, 10),
                    string.Join(",", inspector.GetComponentsInChildren<Deets.HeaderFieldView>().Select(h => h.Label?.Text)));
                Sweep("Project scene, a project resource selected", inspector.transform);
                foreach (var header in headers) header.CollapsableToggle.isOn = true;
                Sweep("Project scene, a project resource selected, its collapsible rows open", inspector.transform);
                // The resource assigned to the first task, two zones in it: its deployment's Work Zone list opened at its field's point (the
                // inspector behind its blocker), a zone picked.
                var (task, zones, actions) = (Injector.Resolve<IProgrammeController>().IncludedTasks[0], Injector.Resolve<IWorkZoneDataController>(), Injector.Resolve<ISelectionContextActions>());
                Injector.Resolve<IActiveTask>().Value = task;
                for (var i = 0; i < 2; i++) zones.CreateBoxFromBounds(task, inspector.transform, new Bounds(Vector3.zero, Vector3.one), out _);
                Assert.True(HeadlessPlayer.RunUntil(() => zones.AllWorkZones.Count == 2 && actions.Any(a => a.Name == "Assign to Task"), 1000, 10));
                actions.First(a => a.Name == "Assign to Task").Action();
                Deets.SearchableDropdownFieldView workZone = null;
                Assert.True(HeadlessPlayer.RunUntil(() => (workZone = inspector.GetComponentInChildren<Deets.SearchableDropdownFieldView>())?.DropdownField.AllValues?.Count == 2, 1000, 10));
                var list = workZone.DropdownField.transform.Find("List");
                ProgramRun.ClickAt(workZone.DropdownField.transform.Find("_input"));
                Assert.True(list.gameObject.activeInHierarchy, "the Work Zone list is not shown");
                Sweep("Project scene, a deployment's Work Zone list open", list);
                ProgramRun.Command($"click Dropdown/List/Viewport/Content/ListItem(Clone)/_toggle");
                Sweep("Project scene, a deployment's Work Zone picked", inspector.transform);
                // The notifications with all jobs shown and one with steps expanded.
                var notifications = Object.FindObjectOfType<NotificationsView>();
                ProgramRun.Command($"click AllJobsToggle");
                NotificationsViewJobItem job = null;
                Assert.True(HeadlessPlayer.RunUntil(() => (job = notifications.Jobs.Items.FirstOrDefault(j => j.gameObject.activeSelf && j.ActiveSubItems > 0)) != null, 1000, 10));
                ProgramRun.ClickAt(job.ToggleDropdown);
                ProgramRun.Command($"frames 1");
                Assert.True(job.ToggleDropdown.IsContentActive);
                Sweep("Project scene, the notifications with all jobs shown, one expanded", ClickSweep.Window(notifications));
                // A sequence's editor docked, opened with a double click on its row; its export (as an image sequence: no FFmpeg needed)
                // shows its progress popup, then is cancelled.
                var sequences = ViewStateTests.Window<SequencesMenuInstaller>();
                sequences.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
                ProgramRun.ClickRow(sequences, "Sequence", 2);
                var editor = Object.FindObjectOfType<SequencesView>();
                ProgramRun.Command($"frames 1");
                Assert.Same(editor.TabContent, editor.TabContent.Tab.Panel.ActiveTab.Content);
                // The selection inspector's panel, in front of the right column and the Gantt by design, is closed at its Close button.
                if (WinDocky.TabContentManager.Instance.TryGetExistingContentInstance("457a44dd-1a92-41f9-abc6-1c044a991eeb", out var selection)) ProgramRun.ClickAt(selection.Tab.transform.Find("Close"));
                var track = editor.DateTimeBar.Content.GetWorldRect();
                ProgramRun.Command($"click {track.x + track.width / 4} {track.center.y}");
                Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ISequencesDataController>().Sequences.Values.Single().ProjectTimes.Count == 1, 1000, 10));
                // Its time scale shows the first half of the sequence, as the user's drag of its scrollbar's handle sets it.
                editor.Scrollbar.SetTargetBounds(new Range<double>(0, 0.5), false);
                ProgramRun.Command($"frames 5");
                // The docked panel lies in front of the bottom cells by design; the editor and the toggles that show windows stay in reach.
                var canvas = Object.FindObjectOfType<TabbedWindowToggle>().transform.parent.parent;
                foreach (var within in new[] { ClickSweep.Window(editor), canvas.Find("ListWindowToggles") }.Concat(new[] { "FolderLocationPopup", "PreferencesPopup", "SkyboxViewToggle", "SceneViewStateAll", "SceneViewState4D", "SceneViewStateSceneFilter" }.Select(canvas.Find)))
                    Sweep($"Project scene, a sequence's editor docked, its scale's labels shown: {within.name}", within);
                var (videoFolder, preferences) = (LorsaniaFoldersBuilder.VideoFolder.Value, Injector.Resolve<IPreferences>());
                (LorsaniaFoldersBuilder.VideoFolder.Value, preferences.VideoImageSequence.Value) = (System.IO.Directory.CreateTempSubdirectory("h59").FullName, true);
                editor.ExportButton.onClick.Invoke();
                foreach (var warning in Object.FindObjectsOfType<UserInputView>().Where(p => p.Title == "Warning")) ProgramRun.Click(warning, "Export");
                var progress = Object.FindObjectOfType<SequenceRecordingView>();
                Assert.True(progress != null && Injector.Resolve<ISequenceRecordingController>().IsExporting);
                Sweep("Project scene, a sequence's export progress popup", ClickSweep.Window(progress));
                progress.CancelButton.onClick.Invoke();
                System.IO.Directory.Delete(LorsaniaFoldersBuilder.VideoFolder.Value, true);
                (LorsaniaFoldersBuilder.VideoFolder.Value, preferences.VideoImageSequence.Value) = (videoFolder, false);
                break;
            case "TestingScene":
                // Signed in by its Login, which unlocks its project controls.
                ProgramRun.Start(Player.Scenes.Testing);
                using (LicensedSignIn.Host(LicensedSignIn.Token(email)))
                {
                    Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IRegions>().Auths != null, 1000, 10));
                    ProgramRun.Command($"click _loginButton");
                    Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<OfflineTestingController>().GetComponentInChildren<CanvasGroup>().interactable, 1000, 10));
                    Sweep("Testing panel (TestingScene), signed in");
                    // A project created from the panel opens under it.
                    ProgramRun.Command($"type _projectNameInput h59 Slip");
                    ProgramRun.Command($"click _createButton");
                    var projects = Injector.Resolve<ProjectControllerPC>();
                    Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "h59 Slip" && !projects.IsLoadingScene, 1000, 10));
                    Sweep("Testing panel, a project opened from it");
                }
                break;
            case "DemoMenu":
                ProgramRun.Start(Player.Scenes.DemoMenu);
                Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(Object.FindObjectOfType<SelectableMenuDeets>()).Length > 0, 100, 10));
                Sweep("DemoMenu");
                break;
        }
        // Views that miss the same parts share one heading.
        var report = string.Concat(sweeps.Where(s => s.missed != "").GroupBy(s => s.missed).Select(g => $"## {string.Join(" | ", g.Select(s => s.view))}\n{g.Key}"));
        Assert.True(report == "", "Parts that a click at their own point does not reach: the part (its type) [its rect, x..x, y..y from the bottom left] <- what the click reached {why}, under each window [its rect]\n" + report);
    }
}

/// <summary>The sweep: each active, interactable part (a Selectable, or a raycast graphic with a click, press or drag handler) of the
/// loaded scenes (or under <c>within</c>) that a click at its rect's centre does not reach, per window (the part's ancestor right
/// under its top canvas); empty when each is reached. Callable from any test: ClickSweep.Sweep() after the scene is up.</summary>
public static class ClickSweep
{
    public static Transform Window(Component part)
    {
        var window = part.transform;
        for (var t = part.transform; t.parent != null; t = t.parent) if (t.parent.GetComponent<Canvas>() != null) window = t;
        return window;
    }

    public static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    /// <summary>The last two names of the path from the window (".": the window itself).</summary>
    static string Label(Transform t, Transform window)
    {
        if (t == window) return ".";
        var names = new List<string>();
        for (var p = t; p != null && p != window && names.Count < 2; p = p.parent) names.Insert(0, p.name);
        return string.Join("/", names);
    }

    static string Span(Rect r) => FormattableString.Invariant($"[{r.xMin:0}..{r.xMax:0},{r.yMin:0}..{r.yMax:0}]");

    public static string Sweep(Transform within = null)
    {
        HeadlessPlayer.Frames(1);
        var events = EventSystem.Ensure();
        bool TakesRaycasts(Component part)
        {
            foreach (var group in part.GetComponentsInParent<CanvasGroup>()) { if (!group.blocksRaycasts) return false; if (group.ignoreParentGroups) break; }
            return true;
        }
        var parts = Object.FindObjectsOfType<Selectable>().Where(s => s.IsActive() && s.IsInteractable()).Cast<Component>()
            .Concat(Object.FindObjectsOfType<Graphic>().Where(g => g.raycastTarget && g.IsActive() && g.GetComponent<Selectable>() == null
                && g.GetComponents<Component>().Any(c => c is IPointerClickHandler or IPointerDownHandler or IDragHandler)))
            .Where(p => (within == null || p.transform.IsChildOf(within)) && TakesRaycasts(p));
        var missed = new List<(Transform window, string part, string reached, bool behind, string hit)>();
        var counted = new Dictionary<Transform, int>();
        foreach (var part in parts)
        {
            var rect = ((RectTransform)part.transform).GetWorldRect();
            // Screen-wide parts (a popup's blocker, the scene's pointer receiver) take the clicks where nothing lies over them.
            if (rect.xMin <= 0 && rect.yMin <= 0 && rect.xMax >= Screen.width && rect.yMax >= Screen.height) continue;
            // A part scrolled out of its scroll view's viewport, where a mask clips it, is out of reach as meant; unclipped, it takes the
            // clicks beyond its window.
            var viewport = part.GetComponentInParent<ScrollRect>()?.viewport;
            var outside = viewport != null && part.transform.IsChildOf(viewport) && !viewport.GetWorldRect().Contains(rect.center);
            if (outside && part.GetComponentsInParent<RectMask2D>().Cast<UIBehaviour>().Concat(part.GetComponentsInParent<Mask>())
                .Any(mask => mask.isActiveAndEnabled && !((RectTransform)mask.transform).GetWorldRect().Contains(rect.center))) continue;
            var window = Window(part);
            counted[window] = counted.GetValueOrDefault(window) + 1;
            var hit = events.ObjectAt(rect.center)?.transform;
            var offScreen = !new Rect(0, 0, Screen.width, Screen.height).Contains(rect.center);
            var zeroSize = rect.width < 1 || rect.height < 1;
            if (hit != null && hit.IsChildOf(part.transform) && !offScreen && !zeroSize && !outside) continue;
            var why = new List<string>();
            if (!part.GetComponentsInChildren<Graphic>().Any(g => g.raycastTarget && g.IsActive())) why.Add("nographic");
            if (hit != null && part.transform.IsChildOf(hit)) why.Add("own-ancestor");
            if (hit is RectTransform hitRect && Span(hitRect.GetWorldRect()) == Span(rect)) why.Add("same-rect");
            if (offScreen) why.Add("off-screen");
            if (zeroSize) why.Add("zero-size");
            if (outside) why.Add("outside-viewport");
            var hitWindow = hit == null ? null : Window(hit);
            var reached = hit == null ? "nothing" : (hitWindow != window ? hitWindow.name + ":" : "") + Label(hit, hitWindow);
            missed.Add((window, $"{Label(part.transform, window)} ({part.GetType().Name})", reached, hitWindow != null && hitWindow != window, $"{Span(rect)} <- {reached} {{{string.Join(",", why)}}}"));
        }
        var text = new System.Text.StringBuilder();
        foreach (var window in missed.GroupBy(m => m.window).OrderBy(w => w.Key.name, StringComparer.Ordinal))
        {
            var header = $"  {window.Key.name} {Span(((RectTransform)window.Key).GetWorldRect())}";
            // A window under another, none of whose parts takes a click, in one line.
            if (window.Count() == counted[window.Key] && window.Count() > 3 && window.All(m => m.behind))
            {
                text.AppendLine($"{header}: none of its {window.Count()} parts takes a click at its point; they reach {string.Join(", ", window.Select(m => m.reached).Distinct().Take(3))}");
                continue;
            }
            text.AppendLine(header + ":");
            foreach (var same in window.GroupBy(m => (m.part, m.hit)))
                text.AppendLine($"    {same.Key.part}{(same.Count() > 1 ? $" x{same.Count()}" : "")} {same.Key.hit}");
        }
        return text.ToString();
    }
}
