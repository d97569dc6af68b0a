using Newtonsoft.Json.Linq;
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// Generation, in the project scene as the start builds it: an automation is drawn and generated from the
/// selected definition's inspector panel, the generator's IFC is placed in the project, and the instance's IFC is saved.
/// </summary>
public class AutomationGenerationTests : IDisposable
{
    const string Email = "h13gen.automation@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void AnAutomationDrawnOnTheGroundIsGeneratedFromItsDefinitionsPanelAndItsIfcIsPlacedInTheProject()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13gen Automations");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13gen Kerb");
        ProgramRun.OpenProject(Email, tenantId, "h13gen Kerb");
        ProgramRun.WaitForMap();

        // A line definition (the form's first shape), made through the automations menu.
        ProgramRun.Show("AutomationsMenu");
        var menu = Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "AutomationsMenu");
        menu.Model.Actions.Single(a => a.Name == "Create Automation Definition").Action();
        var popup = ProgramRun.Popup("New Automation Definition");
        popup.GetComponentsInChildren<Deets.InputFieldView>().First().Text = "h13gen_Kerb";
        var ghx = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".ghx");
        System.IO.File.WriteAllText(ghx, "<h13gen definition/>");
        ProgramRun.Command($"answer \"{ghx}\"");
        popup.GetComponentInChildren<Deets.PickerFieldView>().OpenPickerButton.onClick.Invoke();
        ProgramRun.Click(popup, "Submit");
        SelectableMenuItemData row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = menu.Model.Items.FirstOrDefault(i => i.Name == "h13gen Kerb")) != null, 1000, 10));
        // Submit leaves the form open (over the scene's middle): Cancel closes it.
        ProgramRun.Click(popup, "Cancel");
        row.Click();

        // The panel's shape field starts the line tool; two typed clicks on the ground (further apart than the tool's pick
        // radius of a placed point, which takes a nearer click as that point) and Return draw the line.
        var inspector = InspectorTests.SelectionInspector();
        ShapeFieldView shape = null;
        Assert.True(HeadlessPlayer.RunUntil(() => inspector.HasPanel("Automation Settings") && (shape = inspector.GetComponentInChildren<ShapeFieldView>()) != null, 1000, 10));
        shape.EditShapeButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IToolController>().CurrentTool is PathTool<IPathToolView>, 1000, 10));
        foreach (var line in new[] { "click 900 500", "click 1100 500", "key return" }) ProgramRun.Command($"{line}");
        // The definition's default parameter, a distance in metres, has its field; what is typed in it is sent.
        var metres = inspector.GetComponentInChildren<Deets.InputMetresFieldView>();
        Assert.Equal("New Parameter (ln m)", metres?.Label.Text);
        // Typed under a locale with a decimal comma as well, it is stored and sent in invariant form.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try { metres.InputField.Input.text = "2.5"; } finally { CultureInfo.CurrentCulture = culture; }
        Deets.LabelledButton generate = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (generate = inspector.GetComponentsInChildren<Deets.LabelledButton>().FirstOrDefault(l => l.Text == "Generate" && l.IsInteractable)) != null, 1000, 10));
        generate.Click();

        // The generated object is placed in the project: its create event names the IFC the generator wrote to the bucket.
        var data = Injector.Resolve<IProjectObjectDataController>();
        Automation.AutomationObjectData placed = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (placed = data.ProjectObjects?.Values.OfType<Automation.AutomationObjectData>().FirstOrDefault()) != null, 2000, 10));
        Assert.Equal(("h13gen_Kerb", "h13gen_Kerb", placed.GUID + ".ifc", 2, "2.5"), (placed.GeneratorName, placed.JobName, placed.ModelFileName, placed.Positions.Count, placed.Parameters["New Parameter"]));
        Assert.Contains(ProgramRun.Events(Email, tenantId, projectGuid), e => (string)e["Key"] == $"{projectGuid}/automation/{placed.GUID}/new");
        // The IFC is in the placed object's bucket (the stand-in answers 404 for a missing object, which Post throws on).
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), "consumption/TwoLeggedApi",
            new { action = "signeddownload", bucketKey = placed.ModelBucketKey, objectKey = placed.ModelFileName.Full });

        // Its context action saves the IFC of another generation with the same outline and parameters.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, placed);
        var actions = Injector.Resolve<ISelectionContextActions>();
        Assert.True(HeadlessPlayer.RunUntil(() => actions.Any(x => x.Name == "Download Automation IFC Model"), 1000, 10), string.Join(",", actions.Select(x => x.Name)));
        var saved = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N"), "kerb.ifc");
        ProgramRun.Command($"answer \"{saved}\"");
        actions.First(x => x.Name == "Download Automation IFC Model").Action();
        Assert.True(HeadlessPlayer.RunUntil(() => System.IO.File.Exists(saved), 2000, 10));
        var ifc = System.IO.File.ReadAllText(saved);
        Assert.Matches(@"IFCPROJECT\('.{22}',\$,'h13gen_Kerb'", ifc);
        Assert.Contains("IFCPOLYLINE((#12,#13))", ifc);

        // Another program's instance of the definition (its model a TrimBim file), selected under that locale, shows its stored "2.5" as 2.5 m, not 25.
        ProgramRun.PutFile(tenantId, projectGuid, "models/Kerb.trb", new System.Net.Http.ByteArrayContent(App.Tests.TrimBimTestModel.Build()));
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)new Automation.AutomationObjectCreateData(new ProjectObjectCreateData { GUID = guid, ModelFileName = "Kerb.trb", BucketKey = "models", ObjectName = "Kerb.trb",
            Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }, new() { new VbVector3(0, 0, 0), new VbVector3(5, 0, 0) }, "h13gen_Kerb", "Line", new() { ["New Parameter"] = "2.5" }, true, "h13gen_Kerb_2")).BuildEvent(projectGuid, guid) });
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, ProgramRun.WaitForModel(guid).Data);
            Assert.True(HeadlessPlayer.RunUntil(() => inspector.GetComponentInChildren<Deets.InputMetresFieldView>()?.Metres == 2.5, 1000, 10));
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    /// <summary>The definition form's parameter rows lie beside their Add button, a row's parts side by side:
    /// Add, a row's name field and Remove each take a click at their point.</summary>
    [Fact]
    public void TheDefinitionFormsParameterRowsAddButtonAndRemoveTakeClicksAtTheirPoints()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h56g Automations");
        ProgramRun.CreateProject(Email, tenantId, "h56g Kerb");
        ProgramRun.OpenProject(Email, tenantId, "h56g Kerb");
        ProgramRun.Show("AutomationsMenu");
        Object.FindObjectsOfType<SelectableMenuDeets>().Single(m => m.name == "AutomationsMenu").Model.Actions.Single(a => a.Name == "Create Automation Definition").Action();
        var parameters = ProgramRun.Popup("New Automation Definition").GetComponentInChildren<Automation.AutomationParameterFieldView>();
        ProgramRun.Command($"frames 1");
        ProgramRun.ClickAt(parameters.AddItemButton);
        Assert.Equal(2, parameters.Items.Count);
        ProgramRun.ClickAt(parameters.Items[1].NameInputField);
        Assert.True(parameters.Items[1].NameInputField.isFocused);
        ProgramRun.Command($"type NameInputField#2 Depth");
        ProgramRun.ClickAt(parameters.Items[0].RemoveItemButton);
        Assert.Equal("Depth", parameters.Items.Single().Name);
    }

    [Fact]
    public void AnAutomationObjectJoinsTheInstancesWhenItsModelLoadsAndLeavesWhenTheUserRemovesIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h13auto Instances");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h13auto Wall");
        // Another user's program placed an automation object whose model is a TrimBim file in the project's models.
        ProgramRun.PutFile(tenantId, projectGuid, "models/Wall.trb", new System.Net.Http.ByteArrayContent(App.Tests.TrimBimTestModel.Build()));
        var guid = Guid.NewGuid().ToString();
        var create = new Automation.AutomationObjectCreateData(new ProjectObjectCreateData { GUID = guid, ModelFileName = "Wall.trb", BucketKey = "models", ObjectName = "Wall.trb",
            Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }, new() { new VbVector3(0, 0, 0), new VbVector3(5, 0, 0) }, "h13auto_Wall", "Line", new(), true, "h13auto_Wall_1");
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)create).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "h13auto Wall");

        var instances = Injector.Resolve<Automation.IAutomationInstances>().Instances;
        var wall = ProgramRun.WaitForModel(guid);
        Assert.Equal(new[] { wall.Data }, instances.Cast<ProjectObjectData>());

        // The user removes the selected object with the Delete key and the dialog's Remove button.
        Injector.Resolve<ISelection>().ApplySelection(SelectionType.Set, wall.Data);
        Input.PressKey(KeyCode.Delete);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(KeyCode.Delete);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = ProgramRun.Popup("Remove h13auto_Wall_1?")) != null, 1000, 10));
        ProgramRun.Click(dialog, "Remove");
        Assert.True(HeadlessPlayer.RunUntil(() => instances.Count == 0, 1000, 10));
    }

    /// <summary>An automation object whose converted model comes with a malformed mapping file still finishes
    /// loading.</summary>
    [Fact]
    public void AnAutomationObjectWhoseMappingFileIsMalformedFinishesLoading()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h76auto Mapping");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "h76auto Kerb");
        // Forge translated the model; the conversion service turns it into a glb and a mapping file in the project's files.
        var name = $"Kerb {Guid.NewGuid():N}";
        ModelJobsTests.Put($"/forge/modelderivative/v2/designdata/urn-acc-{name}/manifest", new JObject { ["type"] = "manifest", ["urn"] = $"urn-svf-{name}", ["status"] = "success", ["progress"] = "complete" }.ToString());
        ModelJobsTests.Put($"/convert/ConvertSvfToGlb?urn=urn-svf-{Uri.EscapeDataString(name)}", new JObject { ["status"] = "success", ["bucketKey"] = "vb_glb", ["glbKey"] = name + ".glb", ["mappingKey"] = name + ".json" }.ToString());
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.glb", new System.Net.Http.ByteArrayContent(ModelJobsTests.Triangle()));
        ProgramRun.PutFile(tenantId, projectGuid, $"vb_glb/{Uri.EscapeDataString(name)}.json", new System.Net.Http.StringContent("not a mapping"));
        var guid = Guid.NewGuid().ToString();
        var create = new Automation.AutomationObjectCreateData(new ProjectObjectCreateData { GUID = guid, ModelFileName = name + ".ifc", ModelUrn = $"urn-acc-{name}",
            Transform = new VbTransform(new VbPosition(0, 0, 0), VbRotation.Default) }, new() { new VbVector3(0, 0, 0), new VbVector3(5, 0, 0) }, "h76auto_Kerb", "Line", new(), true, "h76auto_Kerb_1");
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { ((IEventData)create).BuildEvent(projectGuid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "h76auto Kerb");

        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<IProjectObjectController>().AllProjectObjectsLoaded.Value, 2000, 10));
        Assert.Equal(3, Object.FindObjectsOfType<ProjectObjectPC>().Single(o => o.Data?.GUID == guid).GetComponentInChildren<MeshFilter>().sharedMesh.vertexCount);
    }
}
