using System;
using System.IO;
using System.Linq;
using FFmpeg.AutoGen;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// In the project scene as the start builds it: a sequence exported from its editor as an image sequence
/// and as an H.264 MP4 (FFmpeg 7.1's libraries, which .ci/run builds from Debian's source) into the chosen video
/// folder, and the codec warning.
/// </summary>
public class VideoExportTests : IDisposable
{
    const string Email = "m11a.video@example.com";

    public void Dispose() => ProgramRun.Close();

    /// <summary>A sequence, opened in its editor tab with a double click on its row, given two camera keyframes 3 seconds apart
    /// (or the second at another share of its 900-second bar); its editor.</summary>
    static SequencesView SequenceWithTwoKeyframes(float second = 3 / 900f)
    {
        var window = ViewStateTests.Window<SequencesMenuInstaller>();
        window.Actions.NamedActions.Single(a => a.Name == "Create New Sequence").Action.Invoke();
        var sequences = Injector.Resolve<ISequencesDataController>().Sequences;
        ProgramRun.ClickRow(window, "Sequence", 2);
        var view = Object.FindObjectOfType<SequencesView>();
        Assert.Same(view.TabContent, view.TabContent.Tab.Panel.ActiveTab.Content);
        var corners = new Vector3[4];
        view.CameraBar.Content.GetWorldCorners(corners);
        foreach (var at in new[] { 0f, second })
            view.CameraBar.OnPointerClick(new PointerEventData(EventSystem.current) { position = Vector3.Lerp(corners[0], corners[2], at) });
        Assert.True(HeadlessPlayer.RunUntil(() => sequences.Values.Single().Positions.Count == 2, 1000, 10));
        return view;
    }

    [Fact]
    public void ASequenceIsExportedAsAnImageSequenceAndAnMp4IntoTheVideoFolderAndAnH265ChoiceIsWarnedOf()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "m11a Video");
        ProgramRun.CreateProject(Email, tenantId, "m11a Film");
        ProgramRun.OpenProject(Email, tenantId, "m11a Film");
        ProgramRun.WaitForMap();
        var preferences = Injector.Resolve<IPreferences>();
        var folder = Path.Combine(Path.GetTempPath(), "m11a-video-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        var previousFolder = LorsaniaFoldersBuilder.VideoFolder.Value;
        try
        {
            // H265 chosen in the preferences is warned of; H264 is not.
            preferences.VideoCodec.Value = VideoCodec.H265;
            Assert.NotNull(ProgramRun.Popup("H265 Codec Support"));
            // The codec preference is one per process: a warning left listening by an earlier scene warns too.
            foreach (var warning in Object.FindObjectsOfType<UserInputView>().Where(p => p.Title == "H265 Codec Support")) ProgramRun.Click(warning, "Dismiss");
            preferences.VideoCodec.Value = VideoCodec.H264;
            Assert.True(HeadlessPlayer.RunUntil(() => ProgramRun.Popup("H265 Codec Support") == null, 1000, 10));

            var view = SequenceWithTwoKeyframes();

            // Exported as an image sequence of a small size into the chosen folder: numbered PNG frames in a folder named
            // after the sequence.
            LorsaniaFoldersBuilder.VideoFolder.Value = folder;
            preferences.VideoImageSequence.Value = true;
            preferences.VideoWidth.Value = 32;
            preferences.VideoHeight.Value = 18;
            var recording = Injector.Resolve<ISequenceRecordingController>();
            view.ExportButton.onClick.Invoke();
            Assert.True(recording.IsExporting);
            Assert.Equal("Sequence", Object.FindObjectOfType<SequenceRecordingView>().HeaderLabel.text);
            Assert.True(HeadlessPlayer.RunUntil(() => !recording.IsExporting, 1000, 10));
            // An error logged while recording stops the export and deletes its frames; the error's notification tells which.
            Assert.True(Directory.Exists(Path.Combine(folder, "Sequence")), string.Join("\n", Notifications.All.Where(n => n.Text == "Sequence Export Error").SelectMany(n => n.SubNotifications).Select(n => n.Text)));
            var frames = Directory.GetFiles(Path.Combine(folder, "Sequence"), "*.png").OrderBy(f => f).ToArray();
            Assert.True(frames.Length > 1, frames.Length.ToString());
            Assert.EndsWith("000000.png", frames[0]);
            Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, File.ReadAllBytes(frames[0]).Take(4));

            // Exported as an MP4 (at a size whose bit rate x264 takes: 1 kbit/s or more): one H.264 track ('avc1') muxed
            // with its index ('moov') and frames ('mdat').
            preferences.VideoImageSequence.Value = false;
            preferences.VideoWidth.Value = 64;
            preferences.VideoHeight.Value = 36;
            view.ExportButton.onClick.Invoke();
            Assert.True(recording.IsExporting);
            Assert.True(HeadlessPlayer.RunUntil(() => !recording.IsExporting, 1000, 10));
            var video = Path.Combine(folder, "Sequence.mp4");
            Assert.True(File.Exists(video), string.Join("\n", Notifications.All.Where(n => n.Text == "Sequence Export Error").SelectMany(n => n.SubNotifications).Select(n => n.Text)));
            var text = System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(video));
            Assert.Equal("ftyp", text.Substring(4, 4));
            Assert.All(new[] { "moov", "mdat", "avc1" }, box => Assert.Contains(box, text));
        }
        finally
        {
            LorsaniaFoldersBuilder.VideoFolder.Value = previousFolder;
            preferences.VideoImageSequence.Value = false;
            preferences.VideoWidth.Value = 1920;
            preferences.VideoHeight.Value = 1080;
            preferences.VideoCodec.Value = VideoCodec.H264;
            VideoCodecWarning.Mute.Value = false;
            Directory.Delete(folder, true);
        }
    }

    /// <summary>The export's progress bar shows the percentage its label shows, and a click at the window's
    /// close button's point or beside the popup leaves it showing while the export runs on.</summary>
    [Fact]
    public void TheExportProgressBarFollowsItsPercentageAndOnlyCancelStopsIt()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h62d Video");
        ProgramRun.CreateProject(Email, tenantId, "h62d Reel");
        ProgramRun.OpenProject(Email, tenantId, "h62d Reel");
        ProgramRun.WaitForMap();
        var preferences = Injector.Resolve<IPreferences>();
        var folder = Directory.CreateTempSubdirectory("h62d").FullName;
        var was = LorsaniaFoldersBuilder.VideoFolder.Value;
        (LorsaniaFoldersBuilder.VideoFolder.Value, preferences.VideoImageSequence.Value) = (folder, true);
        try
        {
            // A span ten times the other tests' keeps the export running through the clicks below.
            SequenceWithTwoKeyframes(30 / 900f).ExportButton.onClick.Invoke();
            var (recording, view) = (Injector.Resolve<ISequenceRecordingController>(), Object.FindObjectOfType<SequenceRecordingView>());
            Assert.True(HeadlessPlayer.RunUntil(() => view.ProgressSlider.value >= 1, 1000, 1));
            Assert.Equal(float.Parse(view.ProgressLabel.text.TrimEnd('%'), System.Globalization.CultureInfo.InvariantCulture) / 100, view.ProgressSlider.normalizedValue, 0.0001);
            foreach (var at in new[] { ((RectTransform)view.PopupContent.Window.CloseButton.transform).GetWorldRect().center, Vector2.one })
                foreach (var line in new FormattableString[] { $"click {at.x} {at.y}", $"frames 1" }) ProgramRun.Command(line);
            Assert.True(recording.IsExporting && view.isActiveAndEnabled);
            ProgramRun.ClickAt(view.CancelButton);
            Assert.False(recording.IsExporting);
        }
        finally
        {
            LorsaniaFoldersBuilder.VideoFolder.Value = was;
            preferences.VideoImageSequence.Value = false;
            Directory.Delete(folder, true);
        }
    }

    /// <summary>The preferences, the folder locations and the export's progress popup lay their parts in rows, so
    /// each takes a click at its point: the field of view slider dragged and Image Sequence turned on in the preferences, the
    /// video folder picked in the folder locations (each shown by its toggle), and the export stopped by its popup's Cancel.</summary>
    [Fact]
    public void ThePreferencesFolderLocationsAndExportProgressPopupsTakeClicksAtTheirPartsPoints()
    {
        var tenantId = ProgramRun.CreateTenant(Email, "h59d Video");
        ProgramRun.CreateProject(Email, tenantId, "h59d Reel");
        ProgramRun.OpenProject(Email, tenantId, "h59d Reel");
        ProgramRun.WaitForMap();
        var preferences = Injector.Resolve<IPreferences>();
        var folder = Directory.CreateTempSubdirectory("h59d").FullName;
        var was = (folder: LorsaniaFoldersBuilder.VideoFolder.Value, fov: preferences.CameraFov.Value);
        try
        {
            ProgramRun.ClickAt(Object.FindObjectOfType<PreferencesPopup>().Target.Toggle);
            ProgramRun.Command($"frames 1");
            var settings = Object.FindObjectOfType<PreferencesView>();
            var at = ((RectTransform)settings.CameraFov.transform).GetWorldRect().center;
            ProgramRun.Command($"drag {at.x} {at.y} 50 0");
            Assert.True(preferences.CameraFov.Value > was.fov + 10, preferences.CameraFov.Value.ToString());
            ProgramRun.ClickAt(settings.VideoImageSequence.transform.Find("Toggle/_onToggle"));
            Assert.True(preferences.VideoImageSequence.Value);
            foreach (var line in new[] { "click 1 1", "frames 1" }) ProgramRun.Command($"{line}");

            ProgramRun.ClickAt(Object.FindObjectOfType<FolderLocationPopup>().Target.Toggle);
            ProgramRun.Command($"frames 1");
            var locations = Object.FindObjectOfType<FolderLocationView>();
            UnityFileBrowser.FileBrowser.QueueAnswer(folder);
            ProgramRun.ClickAt(locations.VideoFolder.OpenPickerButton);
            Assert.Equal(folder, LorsaniaFoldersBuilder.VideoFolder.Value);
            foreach (var line in new[] { "click 1 1", "frames 1" }) ProgramRun.Command($"{line}");

            SequenceWithTwoKeyframes().ExportButton.onClick.Invoke();
            var recording = Injector.Resolve<ISequenceRecordingController>();
            Assert.True(recording.IsExporting);
            ProgramRun.Command($"frames 1");
            ProgramRun.ClickAt(Object.FindObjectOfType<SequenceRecordingView>().CancelButton);
            Assert.False(recording.IsExporting);
            Assert.False(Directory.Exists(Path.Combine(folder, "Sequence")));
        }
        finally
        {
            (LorsaniaFoldersBuilder.VideoFolder.Value, preferences.CameraFov.Value) = was;
            preferences.VideoImageSequence.Value = false;
            Directory.Delete(folder, true);
        }
    }
}
