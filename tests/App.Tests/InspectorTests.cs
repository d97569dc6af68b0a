using System;
using System.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: the selection inspector shows the selected model's
/// transform panel, and editing a position field moves the model and sends its transform event.
/// </summary>
public class InspectorTests : IDisposable
{
    const string Email = "k14b.inspector@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>The selection inspector's view, its tab opened as a row's double click opens it.</summary>
    internal static InspectorView SelectionInspector()
    {
        SelectionInspectorController.Open();
        return Object.FindObjectsOfType<InspectorView>().Single(v => v.GetComponent<SelectionInspectorInstaller>() != null);
    }

    [Fact]
    public void ASelectedModelsTransformPanelMovesItWhenAPositionFieldIsEditedAndSendsItsTransform()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k14b Inspector");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k14b Berth");
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Tower.trb");
        ProgramRun.OpenProject(Email, tenantId, "k14b Berth");
        var tower = ProgramRun.WaitForModel(modelGuid);

        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, tower);
        var inspector = InspectorTests.SelectionInspector();
        // The panel opens in lat/long; the user switches it to the grid.
        Deets.BinaryToggleField space = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Transform") && (space = inspector.GetComponentInChildren<Deets.BinaryToggleField>()) != null, 1000, 10));
        space.Toggle.isOn = true;
        Deets.VectorFieldView position = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Transform") && (position = inspector.GetComponentsInChildren<Deets.VectorFieldView>()
            .FirstOrDefault(v => v.Value?.Values.FirstOrDefault()?.Name == "X")) != null, 1000, 10));
        var x = position.GetComponentsInChildren<Deets.InputFieldView>().First(f => f.Label.Text == "X");
        x.InputField.text = "12";
        x.InputField.onEndEdit.Invoke("12");

        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => (string)e["Key"] == $"{projectGuid}/object/{modelGuid}/transform"), 1000, 10));
        Assert.Equal(12, tower.transform.position.x, 3);
    }

    /// <summary>Each part of a selected model's inspector fields takes a click at its own point; the task
    /// inspector shows a task's type beside its name.</summary>
    [Fact]
    public void EachPartOfTheInspectorsFieldsTakesAClickAtItsOwnPoint()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h53f Parts");
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, ProgramRun.CreateProject(Email, tenantId, "h53f Yard"), "Shed.trb");
        ProgramRun.OpenProject(Email, tenantId, "h53f Yard");
        var shed = ProgramRun.WaitForModel(modelGuid);
        TransformInspectorData.Space.Value = CoordinateSpaces.Coordinates; // the panel's choice is the process's: lat/long here
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, shed);
        var inspector = SelectionInspector();
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Rendering Materials") && inspector.GetComponentInChildren<Deets.SliderFieldView>() != null, 1000, 10));
        static GameObject Click(Component part) { ProgramRun.ClickAt(part); return UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject; }

        // Latitude, longitude and altitude each take a click at their points and a typed value, which moves the shed there.
        foreach (var (input, n) in inspector.GetComponentInChildren<Deets.VectorFieldView>().GetComponentsInChildren<Deets.InputFieldView>().Select((f, i) => (f.InputField, i + 1)))
        {
            Assert.Same(input.gameObject, Click(input));
            ProgramRun.Command($"type Vector(Clone)/ChildContentRoot/Label(Clone)/FieldParent/Input(Clone)/InputField#{n} 12.5");
        }
        TransformManipulation.GetPositionAndRotation(shed.transform, CoordinateSpaces.Coordinates, out var at, out _);
        Assert.Equal((12.5, 12.5, 12.5), (Math.Round(at.x, 5), Math.Round(at.y, 5), Math.Round(at.z, 2)));
        // The opacity slider and its input each take a click; Grid turns on; the material picker opens (its blocker then
        // takes the next click).
        var opacity = inspector.GetComponentInChildren<Deets.SliderFieldView>();
        Assert.Equal((opacity.Slider.gameObject, opacity.InputField.gameObject), (Click(opacity.Slider), Click(opacity.InputField)));
        var space = inspector.GetComponentInChildren<Deets.BinaryToggleField>();
        Click(space.Toggle.transform.Find("_onToggle"));
        Assert.True(space.Toggle.isOn);
        Click(inspector.GetComponentInChildren<Deets.ObjectSelectorFieldView>().ObjectSelectorButton);
        Assert.NotNull(Object.FindObjectOfType<ObjectSelectorMenu>());

        Injector.Resolve<IActiveTask>().Value = ProgramRun.CreateProgramme(1).IncludedTasks[0];
        var header = Object.FindObjectsOfType<InspectorViewHeader>().Single(h => h.GetComponentInParent<TaskInspectorInstaller>() != null);
        Assert.True(HeadlessPlayer.RunUntil(() => header.TypeText.gameObject.activeInHierarchy, 1000, 10));
        Assert.True(((RectTransform)header.TypeText.transform).GetWorldRect().xMin >= ((RectTransform)header.NameDisplayField.transform).GetWorldRect().xMax);
    }

    /// <summary>A selected model's resource views each take a click at their parts' own points; the material
    /// picker's rows lie in its window, a row picking its material by a click at its point.</summary>
    [Fact]
    public void TheResourceViewsPartsAndAMaterialPickersRowEachTakeAClickAtTheirOwnPoint()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h56f Picker");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h56f Yard");
        var modelGuid = ProgramRun.PlaceModel(Email, tenantId, projectGuid, "Shed.trb");
        ProgramRun.OpenProject(Email, tenantId, "h56f Yard");
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, ProgramRun.WaitForModel(modelGuid));
        var inspector = SelectionInspector();
        Deets.ObjectSelectorFieldView field = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Rendering Materials") && (field = inspector.GetComponentInChildren<Deets.ObjectSelectorFieldView>()) != null, 1000, 10));
        foreach (var part in inspector.GetComponentsInChildren<ResourcesDataView>().SelectMany(v => v.GetComponentsInChildren<UnityEngine.UI.Selectable>()))
            Assert.True(UnityEngine.EventSystems.EventSystem.Ensure().ObjectAt(((RectTransform)part.transform).GetWorldRect().center).transform.IsChildOf(part.transform), part.name);

        ProgramRun.ClickAt(field.ObjectSelectorButton);
        ProgramRun.Command($"frames 1");
        var picker = Object.FindObjectOfType<ObjectSelectorMenu>();
        var row = picker.GetComponentsInChildren<SelectableMenuItemView>().Single(r => r.transform.Find("Name").GetComponent<TMPro.TMP_Text>().text == "Material 2 - Shed.trb");
        Assert.True(((RectTransform)picker.PopupContent.Window.transform).GetWorldRect().Contains(((RectTransform)row.transform).GetWorldRect().center));
        ProgramRun.ClickAt(row);
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Events(Email, tenantId, projectGuid).Any(e => ((string)e["Key"]).EndsWith($"/object/{modelGuid}/set")), 1000, 10));
    }

    /// <summary>An automation's parameter in metres takes a click at its input's point and a typed value.</summary>
    [Fact]
    public void AMetresFieldsInputTakesAClickAtItsPoint()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h56f Metres");
        ProgramRun.CreateProject(Email, tenantId, "h56f Kerb");
        ProgramRun.OpenProject(Email, tenantId, "h56f Kerb");
        ProgramRun.Show("AutomationsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "AutomationsMenu");
        menu.Model.Actions.Single(a => a.Name == "Create Automation Definition").Action();
        var popup = ProgramRun.Popup("New Automation Definition");
        popup.GetComponentsInChildren<Deets.InputFieldView>().First().Text = "h56f_Kerb";
        var ghx = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ghx");
        System.IO.File.WriteAllText(ghx, "<h56f definition/>");
        ProgramRun.Command($"answer \"{ghx}\"");
        popup.GetComponentInChildren<Deets.PickerFieldView>().OpenPickerButton.onClick.Invoke();
        ProgramRun.Click(popup, "Submit");
        ProgramRun.Click(popup, "Cancel");
        ProgramRun.ClickRow(menu, "h56f Kerb");
        var inspector = SelectionInspector();
        Deets.InputMetresFieldView metres = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (metres = inspector.GetComponentInChildren<Deets.InputMetresFieldView>()) != null, 1000, 10));
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(metres.InputField.Input);
        Assert.Same(metres.InputField.Input.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
    }
}
