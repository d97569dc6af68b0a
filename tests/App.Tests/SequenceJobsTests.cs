using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: sequences made, renamed, cloned and removed through their
/// window and inspector, keyframes added, moved and removed in the sequence editor and played back.
/// </summary>
public class SequenceJobsTests : IDisposable
{
    const string Email = "k15a.sequences@example.com";

    public void Dispose() => ProgramRun.Close();

    static string[] SentKeys(int tenantId, string projectGuid, string type) =>
        ProgramRun.Events(Email, tenantId, projectGuid).Select(e => (string)e["Key"]).Where(k => k.Contains($"/{type}/")).Select(k => k.Split('/')[3]).ToArray();

    /// <summary>The inspector's sequence panel as the selection inspector fills it for the one chosen sequence.</summary>
    static SequenceInspectorData Inspect(Zenject.SceneContext scene, Sequence sequence)
    {
        var data = new InspectorData(new List<object> { sequence });
        var inspector = new Zenject.DiContainer(scene.Container);
        inspector.BindInterfacesAndSelfTo<SequenceInspectorDataProvider>().AsSingle();
        ((SequenceInspectorDataProvider)inspector.Resolve(typeof(SequenceInspectorDataProvider))).ProvideData(data);
        return data.GetOrCreate<SequenceInspectorData>().Value;
    }

    /// <summary>A screen point at this fraction along the bar's track.</summary>
    static Vector2 Along(RectTransform content, float fraction)
    {
        var corners = new Vector3[4];
        content.GetWorldCorners(corners);
        return Vector3.Lerp(corners[0], corners[2], fraction);
    }

    static void Press(KeyCode key)
    {
        Input.PressKey(key);
        HeadlessPlayer.Frame();
        Input.ReleaseKey(key);
        HeadlessPlayer.Frame();
    }

    [Fact]
    public void ASequenceIsMadeRenamedClonedGivenKeyframesThatMoveAndGoPlayedBackAndRemoved()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Sequences");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k15a Flight");
        var scene = ProgramRun.OpenProject(Email, tenantId, "k15a Flight");
        ProgramRun.WaitForMap();
        var sequences = Injector.Resolve<ISequencesDataController>().Sequences;
        var window = ViewStateTests.Window<SequencesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => window.Model.Items.Any(i => i.Name == "Sequence"), 1000, 10));
        var sequence = sequences.Values.Single();

        Inspect(scene, sequence).Name.Value.Text.Value = "Approach";
        Assert.True(HeadlessPlayer.RunUntil(() => window.Model.Items.Any(i => i.Name == "Approach"), 1000, 10));

        // Opened in its editor tab with a double click on its row, a click on the camera track adds a keyframe at the camera's place.
        ProgramRun.ClickRow(window, "Approach", 2);
        var view = Object.FindObjectOfType<SequencesView>();
        var camera = Object.FindObjectOfType<MainCamera>().transform;
        camera.position = new Vector3(1, 2, 3);
        view.CameraBar.OnPointerClick(new PointerEventData(EventSystem.current) { position = Along(view.CameraBar.Content, 0) });
        camera.position = new Vector3(4, 5, 6);
        view.CameraBar.OnPointerClick(new PointerEventData(EventSystem.current) { position = Along(view.CameraBar.Content, 3 / 900f) });
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.Positions.Count == 2 && view.CameraBar.Keyframes.Count == 2, 1000, 10));

        // The second keyframe dragged along the track moves once the dialog's Move is clicked.
        var second = (SequencesViewTrackBarItem)view.CameraBar.Keyframes[1];
        second.OnBeginDrag(new PointerEventData(EventSystem.current) { position = Along(view.CameraBar.Content, 3 / 900f) });
        second.OnEndDrag(new PointerEventData(EventSystem.current) { position = Along(view.CameraBar.Content, 2 / 900f) });
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Move 1 Camera Keyframes?") != null, 1000, 10));
        ProgramRun.Click(ProgramRun.Popup("Move 1 Camera Keyframes?"), "Move");
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.Positions.Count == 2 && (sequence.Positions[1].DateTime - SequencesView.StartTime).TotalSeconds == 2, 1000, 10));

        // Played back, the camera flies from the first keyframe to the last and the play toggle goes off at the end.
        camera.position = Vector3.zero;
        view.PlaybackToggle.isOn = true;
        Assert.True(HeadlessPlayer.RunUntil(() => !view.PlaybackToggle.isOn, 1000, 10));
        Assert.True(Vector3.Distance(new Vector3(4, 5, 6), camera.position) < 0.01f, camera.position.ToString());

        // The first keyframe, chosen on its track, goes with the Delete key and the dialog's Delete.
        ((SequencesViewTrackBarItem)view.CameraBar.Keyframes[0]).OnPointerClick(new PointerEventData(EventSystem.current));
        Press(KeyCode.Delete);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title?.StartsWith("Delete") == true)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.Positions.Count == 1 && view.CameraBar.Keyframes.Count == 1, 1000, 10));

        // Cloned, the copy keeps the keyframe; the original is removed through its dialog and its editor closes.
        Inspect(scene, sequence).Actions.Single(a => a.Name == "Clone").Action.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => sequences.Count == 2, 1000, 10));
        Assert.Equal(1, sequences.Values.Single(s => s != sequence).Positions.Count);
        Inspect(scene, sequence).Actions.Single(a => a.Name == "Delete").Action.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title?.StartsWith("Delete") == true)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => sequences.Count == 1 && view == null, 1000, 10));
        Assert.Equal(new[] { "Approach (001)" }, window.Model.Items.Select(i => i.Name));
        Assert.Equal(new[] { "new", "rename", "transform", "transform", "transformremove", "transform", "transformremove", "clone", "remove" },
            SentKeys(tenantId, projectGuid, "sequence"));
    }

    /// <summary>A new project's new sequence, its editor opened by a double click at its row.</summary>
    static SequencesView OpenSequenceEditor(string tenant)
    {
        var tenantId = ProgramRun.CreateTenant(Email, tenant);
        ProgramRun.CreateProject(Email, tenantId, "Reel");
        ProgramRun.OpenProject(Email, tenantId, "Reel");
        ProgramRun.WaitForMap();
        var window = ViewStateTests.Window<SequencesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        ProgramRun.ClickRow(window, "Sequence", 2);
        // The editor's panel is laid out at the end of the frame that opens it: then its parts lie at their points.
        ProgramRun.Command($"frames 1");
        return Object.FindObjectOfType<SequencesView>();
    }

    /// <summary>Clicks at two points of the sequence editor's date track add a keyframe at each point's time.</summary>
    [Fact]
    public void ClicksAtTwoPointsOfADateTrackAddAKeyframeAtEachPointsTime()
    {
        var view = OpenSequenceEditor("h56e Tracks");
        var track = view.DateTimeBar.Content.GetWorldRect();
        Assert.Equal(view.DateTimeBar.gameObject, EventSystem.Ensure().ObjectAt(track.center));
        foreach (var at in new[] { 0.25f, 0.75f }) ProgramRun.Command($"click {track.x + track.width * at} {track.center.y}");
        var times = Injector.Resolve<ISequencesDataController>().Sequences.Values.Single().ProjectTimes;
        Assert.True(HeadlessPlayer.RunUntil(() => times.Count == 2 && view.DateTimeBar.Keyframes.Count == 2, 1000, 10));
        for (var i = 0; i < 2; i++) Assert.True(Math.Abs(((DateTime)times[i].DateTime - SequencesView.GetDateTimeFromViewPos(0.25f + 0.5f * i)).TotalSeconds) <= 1, times[i].DateTime.ToString());
    }

    /// <summary>With the editor's time before a sequence's first date keyframe, as at the start of playback, the
    /// project time is the first keyframe's.</summary>
    [Fact]
    public void BeforeTheFirstDateKeyframeTheProjectTimeIsTheFirstKeyframes()
    {
        var view = OpenSequenceEditor("h74 Start");
        var timeline = Injector.Resolve<IProjectTimeline>();
        var sequences = Injector.Resolve<ISequencesDataController>();
        var sequence = sequences.Sequences.Values.Single();
        // Date keyframes at a quarter and three quarters of the track, as its clicks add them, at two project times.
        var (early, late) = (timeline.ProjectDateRange.Value.StartDateTime.AddDays(10), timeline.ProjectDateRange.Value.StartDateTime.AddDays(50));
        sequences.ProjectTime(sequence.guid, SequencesView.GetDateTimeFromViewPos(0.25f), early);
        sequences.ProjectTime(sequence.guid, SequencesView.GetDateTimeFromViewPos(0.75f), late);
        Assert.True(HeadlessPlayer.RunUntil(() => sequence.ProjectTimes.Count == 2, 1000, 10));

        view.SetCurrentDateTime(SequencesView.GetDateTimeFromViewPos(0.1f));
        Assert.Equal(early, timeline.CurrentDateTime.Value);
    }

    /// <summary>The time scale's labels, made once the editor's span changes, lie in the scale's band, below the buttons:
    /// a click at Next keyframe's point moves the time to the keyframe.</summary>
    [Fact]
    public void WithTheTimeScaleLabelledAClickAtNextKeyframeGoesToTheKeyframe()
    {
        var view = OpenSequenceEditor("h59b Scale");
        var track = view.CameraBar.Content.GetWorldRect();
        ProgramRun.Command($"click {track.center.x} {track.center.y}");
        var positions = Injector.Resolve<ISequencesDataController>().Sequences.Values.Single().Positions;
        Assert.True(HeadlessPlayer.RunUntil(() => positions.Count == 1, 1000, 10));
        ProgramRun.Command($"drag SequenceEditor/Scrollbar/MaxHandle -300 0 5");
        ProgramRun.Command($"click 769 256");
        var moved = HeadlessPlayer.RunUntil(() => view.CurrentDateTime.Value == positions[0].DateTime, 1000, 10);
        // The span goes back to the whole track: the view's bounds outlive the editor.
        ProgramRun.Command($"drag SequenceEditor/Scrollbar/MaxHandle 1000 0 5");
        Assert.True(moved, view.CurrentDateTime.Value.ToString());
    }

    [Fact]
    public void TheSunStandsWhereThePlaceAndDatePutItTheSkyboxIsChosenInItsViewAndTheVolumeReachesTheListener()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Sky");
        var guid = Guid.NewGuid().ToString();
        LicensedSignIn.Post(ProgramRun.Backend, LicensedSignIn.Token(Email), $"api/tenants/{tenantId}/events", new[] { new ProjectCreateData
            { guid = guid, name = "k15a Harbour", createUserId = Email, latitude = 60.17, longitude = 24.94 }.BuildEvent(guid, guid) });
        ProgramRun.OpenProject(Email, tenantId, "k15a Harbour");
        var settings = Injector.Resolve<ISunSettings>();
        var preferences = Injector.Resolve<IApplicationPreferences>();
        try
        {
            // With auto rotation on (the preferences' "Sun Auto Rotation"), the sun follows the date the timeline goes to, at the
            // project's place: at local noon of midsummer it stands 90 - 60.17 + 23.44 degrees high, at midnight below.
            settings.Auto.Value = true;
            var sun = Object.FindObjectOfType<Sun>();
            var timeline = Injector.Resolve<IStreamTimeline>();
            timeline.GoToDateWithOffset(new DateTime(2026, 6, 21, 12, 0, 0));
            Assert.True(HeadlessPlayer.RunUntil(() => Math.Abs(sun.Position.Altitude - 53.3) < 0.5 && Math.Abs(sun.transform.parent.localEulerAngles.x - 53.3) < 0.5, 1000, 10),
                sun.Position.Altitude.ToString());
            timeline.GoToDateWithOffset(new DateTime(2026, 6, 21, 0, 0, 0));
            Assert.True(HeadlessPlayer.RunUntil(() => sun.Position.Altitude < 0 && ((SunController)Injector.Resolve<ISunController>()).isNight, 1000, 10), sun.Position.Altitude.ToString());

            // The sky's toggle opens the skybox view, whose "Day" entry sets the scene's skybox.
            var assets = Injector.Resolve<IAssetReferencesPC>();
            Assert.Equal(assets.DefaultSkyboxMaterial, RenderSettings.skybox);
            Object.FindObjectOfType<SkyboxViewToggle>().Toggle.isOn = true;
            SkyboxViewItem day = null;
            Assert.True(HeadlessPlayer.RunUntil(() => (day = Object.FindObjectsOfType<SkyboxViewItem>().FirstOrDefault(i => i.Label.text == "Day")) != null, 1000, 10));
            Assert.True(Object.FindObjectsOfType<SkyboxViewItem>().Single(i => i.Label.text == "Default").Toggle.isOn);
            day.Toggle.isOn = true;
            Assert.Equal(assets.DaySkyboxMaterial, RenderSettings.skybox);

            // The stored volume and mute reach the audio listener.
            preferences.MasterVolume.Value = 40;
            Assert.Equal(0.4f, AudioListener.volume, 3);
            preferences.MasterMuted.Value = true;
            Assert.Equal(0f, AudioListener.volume);
        }
        finally
        {
            settings.Auto.Value = false;
            preferences.MasterMuted.Value = false;
            preferences.MasterVolume.Value = 100;
        }
    }

    /// <summary>A new XR view, made with the XR views window's "Create New XR View": its editor tab opens on it.</summary>
    internal static ArEditorView CreateXrView()
    {
        ViewStateTests.Window<ARMenuInstaller>().Actions.NamedActions.Single(a => a.Name == "Create New XR View").Action.Invoke();
        return Object.FindObjectOfType<ArEditorView>();
    }

    [Fact]
    public void AnXrViewIsMadeInItsEditorWithADateRangeAndAGroundAnchorSavedItsImageTargetWrittenAndDeleted()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a XR");
        var projectGuid = ProgramRun.CreateProject(Email, tenantId, "k15a Pier");
        ProgramRun.OpenProject(Email, tenantId, "k15a Pier");
        // The XR views window lists its rows once the project's models have loaded, after the map is set up.
        ProgramRun.WaitForMap();
        var views = Injector.Resolve<IProjectArViewDataController>();
        // The window's "Create New XR View": a new view named after the count in its editor.
        var editor = CreateXrView();
        var active = Injector.Resolve<IActiveArView>();
        Assert.Equal("XR View 1", editor.EditName.text);
        editor.EditName.text = "k15a Pier View";
        editor.HasDateRangeToggle.isOn = true;
        // The date pickers set the range's end and start.
        active.EndDate.Value = new DateTime(2026, 3, 11);
        active.StartDate.Value = new DateTime(2026, 3, 1);

        // Select Ground chooses the anchor, a drop places it; the Delete key removes it and the editor shows the error.
        editor.SelectGroundButton.onClick.Invoke();
        var anchor = Injector.Resolve<IArGroundAnchor>();
        Assert.Contains(anchor, Injector.Resolve<IGroundAnchorSelection>());
        anchor.Position.Value = new Vector3(2, 0, 3).ToVbPosition();
        Assert.False(editor.ARGroundAnchorErrorPanel.activeSelf);
        Press(KeyCode.Delete);
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Remove Ground Anchor?") != null || Object.FindObjectsOfType<UserInputView>().Any(p => p.Title?.StartsWith("Remove") == true), 1000, 10));
        Object.FindObjectsOfType<UserInputView>().Last(p => p.Title.StartsWith("Remove")).AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => !anchor.Position.Value.IsValid && editor.ARGroundAnchorErrorPanel.activeSelf, 1000, 10));
        anchor.Position.Value = new Vector3(2, 0, 3).ToVbPosition();

        editor.SaveButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => views.ArViews.Any(v => v.name == "k15a Pier View" && v.status == ArViewStatus.Draft && v.timeInfo?.DateRange.IsValid == true && v.groundPosition?.IsValid() == true), 1000, 10));

        // The image target is saved as PNG where the file dialog points, its button clicked at its point (it lay under
        // the task inspector's tab).
        var target = System.IO.Path.Combine(System.IO.Path.GetTempPath(), $"k15a-{Guid.NewGuid():N}.png");
        ProgramRun.Command($"answer \"{target}\"");
        ProgramRun.ClickAt(editor.DownloadImageTargetButton);
        Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, System.IO.File.ReadAllBytes(target).Take(4));
        System.IO.File.Delete(target);

        // Publishing asks in its confirm dialog; with no models in the view it offers only Cancel.
        editor.PublishButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("Publish k15a Pier View?") != null, 1000, 10));
        var confirm = ProgramRun.Popup("Publish k15a Pier View?");
        var buttons = confirm.OtherButtons.Prepend(confirm.AcceptButton).Select(b => b.Text).ToArray();
        Assert.Contains(confirm.GetComponentsInChildren<Deets.LabelledFieldView>(), row => row.Text == "There are no models to Publish");
        Assert.Contains("Cancel", buttons);
        Assert.DoesNotContain("Publish", buttons);
        ProgramRun.Click(confirm, "Cancel");
        var draft = views.ArViews.Single();

        // The XR views window lists the draft; chosen with a click on its row, it is deleted with the Delete key and its dialog.
        var window = ViewStateTests.Window<ARMenuInstaller>();
        SelectableMenuItemData row = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (row = window.Model.Items.SingleOrDefault(i => i.Name == "k15a Pier View")) != null, 1000, 10));
        row.Click();
        Assert.Contains(draft, Injector.Resolve<IArViewSelection>());
        Press(KeyCode.Delete);
        UserInputView dialog = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (dialog = Object.FindObjectsOfType<UserInputView>().FirstOrDefault(p => p.Title?.StartsWith("Delete") == true)) != null, 1000, 10));
        dialog.AcceptButton.Click();
        Assert.True(HeadlessPlayer.RunUntil(() => views.ArViews.All(v => v.guid != draft.guid || v.removed), 1000, 10));
    }

    [Fact]
    public void AnXrViewSavedWithItsDateRangeOffIsUnchangedSoCreateNewXrViewAsksNothingAndTheViewKeepsItsName()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Haul");
        ProgramRun.CreateProject(Email, tenantId, "k15a Quarry");
        ProgramRun.OpenProject(Email, tenantId, "k15a Quarry");
        ProgramRun.WaitForMap();
        var views = Injector.Resolve<IProjectArViewDataController>();
        ProgramRun.Show("XRViewsMenu");
        var create = Player.Commands.Find("XRViewsMenu/Actions/ContentRoot/ButtonTemplate(Clone)/Button").transform;
        // The editor's tab opens on the new view, laid out in the next frame.
        ProgramRun.ClickAt(create);
        ProgramRun.Command($"frames 1");
        var editor = Object.FindObjectOfType<ArEditorView>();
        ProgramRun.Command($"type EditName Haul Road Overview");
        ProgramRun.ClickAt(editor.SaveButton);
        Assert.True(HeadlessPlayer.RunUntil(() => views.ArViews.Any(v => v.name == "Haul Road Overview"), 1000, 10));

        // Nothing changed since the Save: the next view opens at once, named in the editor and saved as a view of its own.
        ProgramRun.ClickAt(create);
        ProgramRun.Command($"frames 1");
        Assert.Null(ProgramRun.Popup("Unsaved Work"));
        ProgramRun.Command($"type EditName Crusher Pad");
        ProgramRun.ClickAt(editor.SaveButton);
        Assert.True(HeadlessPlayer.RunUntil(() => views.ArViews.Select(v => v.name).Order().SequenceEqual(new[] { "Crusher Pad", "Haul Road Overview" }), 1000, 10));
    }

    /// <summary>A headset's XR loader, as the project's XR settings list it: it finds its device and counts its runs.</summary>
    class HeadsetLoader : UnityEngine.XR.Management.XRLoader
    {
        public int Started, Stopped;
        public override bool Initialize() => true;
        public override bool Start() { Started++; return true; }
        public override bool Stop() { Stopped++; return true; }
    }

    [Fact]
    public void TheXrToggleDroppedInTheSceneStartsAnXrSessionWithTheTeleportAreaAndToggledAgainStopsIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Headset");
        ProgramRun.CreateProject(Email, tenantId, "k15a Deck");
        ProgramRun.OpenProject(Email, tenantId, "k15a Deck");
        ProgramRun.WaitForMap();
        UnityEngine.EventSystems.EventSystem.Ensure();
        var loaders = UnityEngine.XR.Management.XRGeneralSettings.Instance.Manager.loaders;
        var headset = ScriptableObject.CreateInstance<HeadsetLoader>();
        loaders.Add(headset);
        try
        {
            // The toggle picks the XR mode up; dropped into the scene, the session starts there with the player shown.
            var toggle = Object.FindObjectOfType<XRModeToggle>();
            var data = Injector.Resolve<IXRModeData>();
            toggle.GetComponent<TBToggle>().isOn = true;
            Assert.Contains(toggle, Injector.Resolve<IXRModeSelection>());
            data.DropXRMode(new VbTransform(new Vector3(1, 0, 2).ToVbPosition(), VbRotation.Default));
            var player = Object.FindObjectOfType<XRPlayer>(true);
            Assert.True(HeadlessPlayer.RunUntil(() => headset.Started == 1 && player.gameObject.activeSelf, 1000, 10));
            Assert.True(data.XRModeActive.Value);
            Assert.Equal(CameraControlMode.XRMode, Injector.Resolve<ICameraMode>().ControlMode.Value);
            Assert.NotNull(GisExtensions.ArcGISMapComponent.GetComponent<UnityEngine.XR.Interaction.Toolkit.TeleportationArea>());

            // Toggled again, the session stops and the desktop camera comes back.
            toggle.GetComponent<TBToggle>().isOn = false;
            Assert.True(HeadlessPlayer.RunUntil(() => !data.XRModeActive.Value && !player.gameObject.activeSelf, 1000, 10));
            Assert.True(headset.Stopped > 0);
            Assert.Null(UnityEngine.XR.Management.XRGeneralSettings.Instance.Manager.activeLoader);
            Assert.True(Object.FindObjectOfType<MainCamera>().Camera.enabled);
        }
        finally { loaders.Remove(headset); }
    }

    /// <summary>With no headset, the XR toggle dropped at the scene's middle ends its try ("No XR detected"); the
    /// camera keeps its mode and a scroll there still zooms it.</summary>
    [Fact]
    public void WithNoHeadsetTheDroppedXrToggleLeavesTheCameraItsModeAndAScrollMovesIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h56a Desk");
        ProgramRun.CreateProject(Email, tenantId, "h56a Bench");
        ProgramRun.OpenProject(Email, tenantId, "h56a Bench");
        ProgramRun.WaitForMap();
        var mode = Injector.Resolve<ICameraMode>().ControlMode.Value;
        var xr = Injector.Resolve<IXRModeData>();
        var dropped = false;
        xr.OnXRModeDropped += _ => dropped = true;
        ProgramRun.Command($"click XRModeToggle");
        ProgramRun.Command($"click 960 540");
        Assert.True(HeadlessPlayer.RunUntil(() => dropped && !xr.XRModeActive.Value, 1000, 10));
        Assert.Equal(mode, Injector.Resolve<ICameraMode>().ControlMode.Value);
        var camera = Camera.main.transform.position;
        ProgramRun.Command($"scroll 960 540 5");
        HeadlessPlayer.Frames(30);
        Assert.NotEqual(camera, Camera.main.transform.position);
    }

    static void Hold(KeyCode key)
    {
        Input.PressKey(key);
        HeadlessPlayer.Frames(3);
        Input.ReleaseKey(key);
        HeadlessPlayer.Frame();
    }

    [Fact]
    public void TheCharacterDroppedIntoTheModelIsDrivenWithTheKeysResetWithRAndLeftWithEscape()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Walk");
        ProgramRun.CreateProject(Email, tenantId, "k15a Yard");
        ProgramRun.OpenProject(Email, tenantId, "k15a Yard");
        ProgramRun.WaitForMap();
        var cameraMode = Injector.Resolve<ICameraMode>();
        var before = cameraMode.ControlMode.Value;

        // The character's toggle picks it up; dropped into the model, it stands there locked until a key is pressed.
        var toggle = Object.FindObjectOfType<InteractiveCharacterToggle>();
        toggle.Toggle.isOn = true;
        Assert.Contains(toggle, Injector.Resolve<ISelection>());
        Injector.Resolve<IInteractiveMenuData>().InteractiveDropped(toggle, new VbTransform(new Vector3(3, 0, 4).ToVbPosition(), VbRotation.Default));
        var character = Object.FindObjectOfType<InteractiveCharacter>();
        Assert.True(character.Prefab.activeSelf);
        Assert.Equal(CameraControlMode.FirstPerson, cameraMode.ControlMode.Value);
        Assert.False(character.ThirdPersonController.IsMovementEnabled);
        // The interactive canvas shows, undocked; Tab docks it.
        var canvas = Object.FindObjectOfType<InteractiveCanvas>();
        Assert.True(canvas.UndockedPanel.activeSelf && !canvas.DockedPanel.activeSelf);
        Hold(KeyCode.Tab);
        Assert.True(canvas.DockedPanel.activeSelf && !canvas.UndockedPanel.activeSelf);
        Hold(KeyCode.W);
        Assert.True(character.ThirdPersonController.IsMovementEnabled);

        // R puts the walked character back where it was dropped; Escape leaves the mode with the camera mode restored.
        character.Prefab.transform.localPosition = new Vector3(5, 0, 0);
        Hold(KeyCode.R);
        Assert.Equal(Vector3.zero, character.Prefab.transform.localPosition);
        Hold(KeyCode.Escape);
        Assert.False(Injector.Resolve<IInteractiveMenuData>().InteractiveModeActive.Value);
        Assert.False(character.Prefab.activeSelf);
        Assert.False(canvas.gameObject.activeSelf);
        Assert.Equal(before, cameraMode.ControlMode.Value);
    }

    [Fact]
    public void TheCarPickedUpIsDroppedOnTheMapWhereTheClickOnTheSceneLands()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "k15a Drive");
        ProgramRun.CreateProject(Email, tenantId, "k15a Road");
        ProgramRun.OpenProject(Email, tenantId, "k15a Road");
        ProgramRun.WaitForMap();

        // The car's toggle picks it up; a click on the scene, whose ray meets the map's ground, drops it there.
        var car = Object.FindObjectOfType<InteractiveCar>();
        Assert.False(car.Prefab.activeSelf);
        Object.FindObjectOfType<InteractiveCarToggle>().Toggle.isOn = true;
        var click = EventSystem.Ensure().Click(Object.FindObjectOfType<SceneDropZone>().gameObject);
        Assert.True(car.Prefab.activeSelf);
        Assert.True(GisExtensions.ArcGISMapComponent.GetComponentInChildren<MeshCollider>().Raycast(Camera.main.ScreenPointToRay(click.position), out var hit, Camera.main.farClipPlane));
        Assert.True(HeadlessPlayer.RunUntil(() => Vector3.Distance(hit.point, car.Prefab.transform.position) < 0.01f, 100), $"{hit.point} {car.Prefab.transform.position}");
    }
}
