using System;
using System.Linq;
using Quanovia.Runtime.Common;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 14 job 2 in the project scene as the start builds it: the selection inspector shows the selected model's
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
}
