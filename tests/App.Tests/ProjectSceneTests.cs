using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The project scene: behind the licence check (the test's own licensed token, handed in by the test's
/// sign-in host as the program receives tokens), with the tenant connected and a project chosen as ProjectControllerPC
/// loads it, the project scene builds as the start builds it: every binding of its scene context resolves and every
/// view it binds wakes.
/// </summary>
public class ProjectSceneTests : IDisposable
{
    const string Email = "site.lead@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void BehindTheLicenceCheckAChosenProjectsSceneBuildsWithEveryBindingResolvedAndEveryViewWoken()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "Ring Road");
        ProgramRun.CreateProject(Email, tenantId, "North Bridge");
        var exceptions = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type == LogType.Exception) exceptions.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        try
        {
            var context = ProgramRun.OpenProject(Email, tenantId, "North Bridge");

            Assert.True(context.HasResolved);
            Assert.Equal("North Bridge", Injector.Resolve<ProjectControllerPC>().ProjectData.name);
            var bindings = (IEnumerable<object>)typeof(Zenject.DiContainer).GetField("_ordered", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Container);
            foreach (var binding in bindings.Where(b => (bool)b.GetType().GetField("Single").GetValue(b)).ToArray())
            {
                var resolved = context.Container.Resolve(((List<Type>)binding.GetType().GetField("Contracts").GetValue(binding))[0]);
                if (resolved is MonoBehaviour view)
                    Assert.True((bool)typeof(MonoBehaviour).GetField("m_Awoken", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(view), view.GetType().Name + " " + view.name);
            }
            Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
        }
        finally { Application.logMessageReceived -= log; }
    }

    /// <summary>Parts that lay on one rect each take a click at their own point (a click lands on what the raycast
    /// hits there): the hierarchy's eye and Collapse All, the local import menu's Import BIM and sort tab, the sequence editor's
    /// Export and speed dropdown, the save-layout dialogue's Name and Save, the exit menu's Reload, Exit and Back to menu.</summary>
    [Fact]
    public void PartsThatSharedARectEachTakeAClickAtTheirOwnPoint()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h53e Parts");
        var guid = ProgramRun.PlaceModel(Email, tenantId, ProgramRun.CreateProject(Email, tenantId, "h53e Quay"), "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "h53e Quay");
        ProgramRun.WaitForModel(guid);
        void Click(Component part, bool click = true)
        {
            var at = ((RectTransform)part.transform).GetWorldRect().center;
            Assert.True(UnityEngine.EventSystems.EventSystem.Ensure().ObjectAt(at).transform.IsChildOf(part.transform), part.name);
            if (click) ProgramRun.ClickAt(part);
        }
        // The model's row shows its eye once its hierarchy is generated (on a worker thread, after the model loads) and the list refreshed.
        HierarchyViewItemPC row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = Object.FindObjectOfType<HierarchyViewItemPC>())?.VisibilityToggle.gameObject.activeInHierarchy == true, 1000, 10));
        Click(row.VisibilityToggle);
        Assert.True(HeadlessPlayer.RunUntil(() => row.Node.isObjectHidden, 100, 10));
        var imports = ViewStateTests.Window<LocalImportMenuInstaller>();
        foreach (var part in new Component[] { Object.FindObjectOfType<HierarchyViewPC>().CollapseAllButton, imports.Actions.GetComponentInChildren<Deets.LabelledButton>().Button,
            imports.SortComparers.GetComponentInChildren<UnityEngine.UI.Button>() }) Click(part, false);

        // A sequence with a keyframe: its Export warns of the empty camera track.
        var sequences = ViewStateTests.Window<SequencesMenuInstaller>();
        sequences.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        ProgramRun.ClickRow(sequences, "Sequence", 2);
        var editor = Object.FindObjectOfType<SequencesView>();
        editor.DateTimeBar.OnPointerClick(new UnityEngine.EventSystems.PointerEventData(null) { position = editor.DateTimeBar.Content.GetWorldRect().center });
        Assert.True(HeadlessPlayer.RunUntil(() => editor.DateTimeBar.Keyframes.Count == 1, 100, 10));
        Click(editor.ExportButton);
        Assert.NotNull(ProgramRun.Popup("Warning"));
        ProgramRun.Click(ProgramRun.Popup("Warning"), "Cancel");
        HeadlessPlayer.Frames(1);
        Click(editor.PlaybackSpeedControls.Dropdown);
        Assert.True(editor.PlaybackSpeedControls.Dropdown.IsExpanded);
        ProgramRun.Command($"click 1 1");
        HeadlessPlayer.Frames(1);

        var picker = Object.FindObjectOfType<WinDocky.LayoutSelectorView>();
        picker.Dropdown.value = picker.Dropdown.options.FindIndex(o => o.text == "Save Layout");
        var dialogue = picker.GetComponentInChildren<WinDocky.SaveLayoutDialogue>();
        Click(dialogue.NameField);
        ProgramRun.Command($"type SaveLayoutDialogue(Clone)/Name h53e Mine");
        Click(dialogue.SaveButton);
        Assert.True(HeadlessPlayer.RunUntil(() => picker.Dropdown.options.Any(o => o.text == "h53e Mine"), 100, 10));

        var exit = Object.FindObjectOfType<ExitProjectView>();
        Click(exit.ReloadProjectButton, false);
        Click(exit.ExitButton, false);
        Click(exit.BackToMainMenuButton);
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !Injector.Resolve<ProjectControllerPC>().IsLoadingScene, 1000, 10));
    }

    /// <summary>Each list window of the third column is shown by a click at its toggle, the others hidden, and its
    /// parts (a menu's UI size, actions, filters, search, dropdown filters with Clear, each sort tab, its button over its toggle; a timeline's
    /// searches, filters, toggles, buttons and scrollbars) each take a click at their point; a sequence, a view state and a note are made by a click at their Create action, and a
    /// search typed after a click at its field keeps the rows it names. A click at a sort tab's toggle half sorts.</summary>
    [Fact]
    public void EachListWindowIsShownByAClickAtItsToggleAndItsPartsTakeClicksAtTheirPoints()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h56b Windows");
        ProgramRun.CreateProject(Email, tenantId, "h56b Dock");
        ProgramRun.OpenProject(Email, tenantId, "h56b Dock");
        ProgramRun.WaitForMap();
        var toggles = Object.FindObjectsOfType<TabbedWindowToggle>();
        Assert.Equal(21, toggles.Length);
        foreach (var toggle in toggles)
        {
            ProgramRun.ClickAt(toggle);
            ProgramRun.Command($"frames 1");
            Assert.Equal(new[] { toggle.WindowToTab }, toggles.Select(t => t.WindowToTab).Where(w => w.activeSelf));
            foreach (var part in toggle.WindowToTab.GetComponentsInChildren<UnityEngine.UI.Selectable>())
                Assert.True(UnityEngine.EventSystems.EventSystem.Ensure().ObjectAt(((RectTransform)part.transform).GetWorldRect().center).transform.IsChildOf((part.GetComponentInParent<TBSortToggle>() ?? (Component)part).transform), part.name);
        }

        SelectableMenuDeets Create(string window, string action)
        {
            var menu = toggles.Single(t => t.WindowToTab.name == window).WindowToTab.GetComponent<SelectableMenuDeets>();
            ProgramRun.Show(window);
            ProgramRun.ClickAt(menu.Actions.GetComponentsInChildren<Deets.LabelledButton>().Single(b => b.Text == action).Button);
            return menu;
        }
        foreach (var (window, action) in new[] { ("SequencesMenu", "Create New Sequence"), ("ViewStatesMenu", "Create New View State") })
        {
            var menu = Create(window, action);
            Assert.True(HeadlessPlayer.RunUntil(() => menu.Model.Items.Count == 1, 1000, 10), window);
        }
        // A second view state (the list in date order); two clicks at the A-Z tab's toggle half sort it by name, then the other way.
        var views = Create("ViewStatesMenu", "Create New View State");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(views).SequenceEqual(new[] { "View State 1", "View State 2" }), 1000, 10));
        for (var i = 0; i < 2; i++) ProgramRun.ClickAt(views.SortComparers.GetComponentsInChildren<TBSortToggle>()[1].transform.Find("_toggle"));
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(views).SequenceEqual(new[] { "View State 2", "View State 1" }), 100, 10), string.Join(",", ProgramRun.Rows(views)));
        var notes = Create("AnnotationsMenu", "Create Annotation");
        ProgramRun.Command($"click 800 400");
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(notes).Length == 1, 1000, 10));
        var search = notes.SearchFilter.GetComponentInChildren<TMPro.TMP_InputField>();
        foreach (var (text, rows) in new[] { ("zz", 0), ("", 1) })
        {
            ProgramRun.ClickAt(search);
            ProgramRun.Command($"type AnnotationsMenu/SearchFilter/InputField {text}");
            Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Rows(notes).Length == rows, 100, 10), text);
        }
    }
}
