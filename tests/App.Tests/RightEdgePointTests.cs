using System;
using System.Linq;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The project scene's right-edge cells: parts that lay on one rect each take a click (a drag) at their own
/// point, as the user gives it.
/// </summary>
public class RightEdgePointTests : IDisposable
{
    const string Email = "h56d.edge@example.com";

    public void Dispose() => ProgramRun.Close();

    static void Open(string name)
    {
        var tenantId = ProgramRun.CreateTenant(Email, name);
        ProgramRun.CreateProject(Email, tenantId, name);
        ProgramRun.OpenProject(Email, tenantId, name);
    }

    [Fact]
    public void AGisLayersPickFileByPointOpensTheFilePicker()
    {
        Open("h56d Pick");
        ProgramRun.ClickAt(Object.FindObjectOfType<GisLayerView>().PickFileButton.Button);
        Assert.NotNull(ProgramRun.Popup("Add Layer File"));
    }

    [Fact]
    public void TheSunsTimeSliderDraggedAtItsPointMovesTheSun()
    {
        Open("h56d Sun");
        Object.FindObjectOfType<VALVIDEX.SunSettingsView>().ItemView.TryGetActiveField("Sun Manual Rotation", out Deets.FieldView field);
        var at = ((RectTransform)((Deets.SliderFieldView)field).Slider.transform).GetWorldRect();
        ProgramRun.Command($"drag {at.center.x} {at.center.y} {-at.width / 4} 0");
        Assert.Equal(90, Injector.Resolve<ISunSettings>().Rotation.Value, 1);
    }

    [Fact]
    public void AVisibilityToggleByPointHidesItsKind()
    {
        Open("h56d Eye");
        ProgramRun.ClickAt(Object.FindObjectOfType<VisibilitySettingsView>().MeasurementsToggle);
        Assert.False(Injector.Resolve<IMeasurementController>().MeasurementsVisible);
    }

    /// <summary>The selection's hide toggles (under its button for all objects before) each take a click at
    /// their point: the selected model is hidden, then the unselected one.</summary>
    [Fact]
    public void TheSelectionsHideTogglesByPointHideTheSelectedThenTheUnselectedModel()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h59g Hide");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h59g Hide");
        var (pierGuid, quayGuid) = (ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Pier.trb"), ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Quay.trb"));
        ProgramRun.OpenProject(Email, tenantId, "h59g Hide");
        var (pier, quay) = (ProgramRun.WaitForModel(pierGuid), ProgramRun.WaitForModel(quayGuid));
        Injector.Resolve<IProjectObjectSelection>().ApplySelection(SelectionType.Set, pier);
        var view = Object.FindObjectOfType<SelectionVisibilityView>();
        Assert.True(HeadlessPlayer.RunUntil(() => view.HideSelectedObjectsToggle.gameObject.activeSelf, 1000, 10));
        ProgramRun.ClickAt(view.HideSelectedObjectsToggle);
        Assert.False(pier.ModelLinker.VisibilityMaskSet.HasOnInstances(1000));
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(view.HideUnselectedObjectsToggle);
        Assert.False(quay.ModelLinker.VisibilityMaskSet.HasOnInstances(1000));
    }

    /// <summary>The sky popup opened by a click at its toggle lies on the canvas, its choices one below another:
    /// a click at Day's point picks it, one at the toggle's point closes the popup.</summary>
    [Fact]
    public void TheSkyPopupOpenedAtItsTogglePicksDayAtItsPointAndClosesAtTheToggle()
    {
        Open("h62c Sky");
        var toggle = Object.FindObjectOfType<SkyboxViewToggle>().Toggle;
        ProgramRun.ClickAt(toggle);
        SkyboxViewItem day = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (day = Object.FindObjectsOfType<SkyboxViewItem>().FirstOrDefault(i => i.Label.text == "Day")) != null, 1000, 10));
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(day);
        Assert.Equal(Injector.Resolve<IAssetReferencesPC>().DaySkyboxMaterial, RenderSettings.skybox);
        ProgramRun.ClickAt(toggle);
        ProgramRun.Command($"frames 1");
        Assert.Null(Object.FindObjectOfType<VALVIDEX.SkyboxView>());
    }

    /// <summary>A click at the task inspector tab's Maximise shows the task inspector in the maximised panel.</summary>
    [Fact]
    public void TheTaskInspectorTabsMaximiseByPointShowsTheInspectorInTheMaximisedPanel()
    {
        Open("h62c Max");
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        ProgramRun.ClickAt(inspector.TabContent.Tab.transform.Find("Maximise"));
        Assert.True(inspector.transform.IsChildOf(WinDocky.TabMaximiser.Instance.Panel.ContentRoot) && inspector.gameObject.activeInHierarchy);
    }

    /// <summary>With the task inspector maximised, a click where its tab's docking panel lies reaches the maximised
    /// inspector (the emptied panel lay in front of the maximised panel).</summary>
    [Fact]
    public void WithTheTaskInspectorMaximisedAClickWhereItsPanelLiesReachesTheInspector()
    {
        Open("h65b Under");
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        var at = ((RectTransform)inspector.TabContent.Tab.Panel.transform).GetWorldRect().center;
        ProgramRun.ClickAt(inspector.TabContent.Tab.transform.Find("Maximise"));
        Assert.True(UnityEngine.EventSystems.EventSystem.Ensure().ObjectAt(at).transform.IsChildOf(inspector.transform));
    }

    /// <summary>With a sequence's editor docked along the bottom, the selection inspector on the right and the XR view
    /// editor docked beside it, a click at the task inspector tab's Maximise shows the inspector in the maximised panel (the XR view
    /// editor lay over the tab).</summary>
    [Fact]
    public void WithTheXrViewEditorDockedBesideTheSelectionInspectorTheTaskInspectorsMaximiseByPointMaximisesIt()
    {
        Open("Front Quay");
        ProgramRun.CreateProgramme(3);
        foreach (var line in new[] { "click 330 811", "frames 1", "click 410 1002" }) ProgramRun.Command($"{line}");
        ProgramRun.ClickRow(ViewStateTests.Window<SequencesMenuInstaller>(), "Sequence", 2);
        foreach (var line in new[] { "click 330 776", "frames 1", "click 410 1002", "frames 1", "click 538 838" }) ProgramRun.Command($"{line}");
        var inspector = Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<TaskInspectorInstaller>() != null);
        Assert.True(inspector.transform.IsChildOf(WinDocky.TabMaximiser.Instance.Panel.ContentRoot) && inspector.gameObject.activeInHierarchy);
    }
}
