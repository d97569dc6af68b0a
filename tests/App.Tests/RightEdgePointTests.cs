using System;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Issue 56 item 5, the project scene's right-edge cells: parts that lay on one rect each take a click (a drag) at their own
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
}
