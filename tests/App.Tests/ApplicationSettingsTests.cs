using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

/// <summary>
/// The application settings on the login menu: window mode, resolution, quality, volume, UI scale and
/// theme chosen there apply at once and are kept for the next start; Clear Data clears the chosen caches and reloads.
/// </summary>
public class ApplicationSettingsTests : IDisposable
{
    const string Email = "i11d.settings@example.com";

    public void Dispose() => ProgramRun.Close();

    [Fact]
    public void SettingsChosenOnTheLoginMenuApplyAndAreKeptForTheNextStart()
    {
        var errors = new List<string>();
        Application.LogCallback log = (message, stack, type) => { if (type is LogType.Exception or LogType.Error) errors.Add(message + "\n" + stack); };
        Application.logMessageReceived += log;
        try
        {
            ProgramRun.SignIn(Email);
            var settings = Object.FindObjectOfType<ApplicationSettingsView>();
            settings.WindowedFullScreenToggle.isOn = true;
            settings.HighGraphicsToggle.isOn = true;
            // One window mode and one quality level at a time.
            Assert.Equal(new[] { false, true, false }, new Toggle[] { settings.FullScreenToggle, settings.WindowedFullScreenToggle, settings.WindowedToggle }.Select(t => t.isOn));
            Assert.Equal(new[] { false, false, true, false }, new[] { settings.LowGraphicsToggle, settings.MedGraphicsToggle, settings.HighGraphicsToggle, settings.UltraGraphicsToggle }.Select(t => t.isOn));
            var resolution = settings.ResolutionDropdown.options.FindIndex(o => o.text == "1280 x 720 @ 60Hz");
            settings.ResolutionDropdown.value = resolution;
            settings.MasterVolumeSlider.value = 40;
            settings.MasterVolumeMuteToggle.isOn = true;
            Object.FindObjectOfType<UiScaleDropdown>().Dropdown.value = Array.IndexOf(UiScaleDropdown.Labels, "150%");
            Object.FindObjectOfType<ThemeToggle>().Toggle.isOn = false;
            HeadlessPlayer.Frames(2);
            Assert.Equal((1280, 720, FullScreenMode.FullScreenWindow), (Screen.width, Screen.height, Screen.fullScreenMode));
            Assert.Equal((int)GraphicsMode.High, QualitySettings.GetQualityLevel());
            Assert.Equal(1.5f, Object.FindObjectOfType<CanvasScaler>().scaleFactor);
            Assert.Same(Injector.Resolve<IAssetReferencesPC>().LightTheme.Colours, Injector.Resolve<IThemeController>().CurrentColourSheet);

            // Clear Data: the custom layouts chosen, Accept clears their folder and reloads the login menu.
            System.IO.Directory.CreateDirectory(LorsaniaFolders.LayoutsFolder);
            var login = Object.FindObjectOfType<LoginView>();
            settings.ClearDataButton.onClick.Invoke();
            var popup = Object.FindObjectsOfType<UserInputView>().Single(p => p.Title == "Clear Data");
            ((Deets.ToggleFieldView)popup.Fields.OfType<Deets.IToggleFieldView>().ElementAt(5)).Toggle.isOn = true;
            Assert.Equal("Accept + Reload", popup.AcceptButton.Text);
            popup.AcceptButton.Click();
            Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() is { } reloaded && reloaded != login, 1000, 10));
            Assert.False(System.IO.Directory.Exists(LorsaniaFolders.LayoutsFolder));

            ProgramRun.Close();
            ProgramRun.SignIn(Email);
            settings = Object.FindObjectOfType<ApplicationSettingsView>();
            Assert.Equal(new[] { false, true, false }, new Toggle[] { settings.FullScreenToggle, settings.WindowedFullScreenToggle, settings.WindowedToggle }.Select(t => t.isOn));
            Assert.Equal(new[] { false, false, true, false }, new[] { settings.LowGraphicsToggle, settings.MedGraphicsToggle, settings.HighGraphicsToggle, settings.UltraGraphicsToggle }.Select(t => t.isOn));
            Assert.Equal("1280 x 720 @ 60Hz", settings.ResolutionDropdown.options[settings.ResolutionDropdown.value].text);
            Assert.Equal((40f, true, false), (settings.MasterVolumeSlider.value, settings.MasterVolumeMuteToggle.isOn, settings.MasterVolumeSlider.interactable));
            Assert.Equal("150%", UiScaleDropdown.Labels[Object.FindObjectOfType<UiScaleDropdown>().Dropdown.value]);
            Assert.Equal(1.5f, Object.FindObjectOfType<CanvasScaler>().scaleFactor);
            Assert.False(Object.FindObjectOfType<ThemeToggle>().Toggle.isOn);
            Assert.Same(Injector.Resolve<IAssetReferencesPC>().LightTheme.Colours, Injector.Resolve<IThemeController>().CurrentColourSheet);
            Assert.True(errors.Count == 0, string.Join("\n", errors));
        }
        finally
        {
            Application.logMessageReceived -= log;
            var prefs = Injector.TryResolve<IApplicationPreferences>();
            if (prefs != null) { prefs.MasterVolume.Value = 100; prefs.MasterMuted.Value = false; prefs.GUIScaling.Value = 1; prefs.DarkTheme.Value = true; }
            Screen.SetResolution(1920, 1080, FullScreenMode.Windowed);
            QualitySettings.SetQualityLevel(0);
        }
    }

    /// <summary>Ultra chosen on the login menu is Ultra after a restart.</summary>
    [Fact]
    public void UltraQualityIsKeptForTheNextStart()
    {
        try
        {
            ProgramRun.SignIn(Email);
            ProgramRun.Command($"click UltraGraphicsToggle");
            ProgramRun.Close();
            ProgramRun.SignIn(Email);
            Assert.Equal((int)GraphicsMode.Ultra, QualitySettings.GetQualityLevel());
            Assert.True(Object.FindObjectOfType<ApplicationSettingsView>().UltraGraphicsToggle.isOn);
        }
        finally { QualitySettings.SetQualityLevel(0); }
    }

    /// <summary>The UI scale's twelve options, too many for the room below its dropdown or above it, open
    /// on the screen, and a click at the last one's point picks it.</summary>
    [Fact]
    public void TheUiScalesTwelveOptionsOpenOnTheScreenAndTakeAClickAtTheirPoint()
    {
        try
        {
            ProgramRun.Start();
            ProgramRun.Command($"click UiScaleDropdown/Dropdown");
            var corners = new Vector3[4];
            var items = Object.FindObjectOfType<UiScaleDropdown>().GetComponentsInChildren<Toggle>().Select(t => { ((RectTransform)t.transform).GetWorldCorners(corners); return (low: corners[0], high: corners[2]); }).ToArray();
            Assert.Equal(12, items.Length);
            Assert.All(items, r => Assert.True(r.low.y >= 0 && r.high.y <= Screen.height, r.ToString()));
            ProgramRun.Command($"click {(items[^1].low.x + items[^1].high.x) / 2} {(items[^1].low.y + items[^1].high.y) / 2}");
            Assert.Equal("350%", UiScaleDropdown.Labels[Object.FindObjectOfType<UiScaleDropdown>().Dropdown.value]);
        }
        finally { var prefs = Injector.TryResolve<IApplicationPreferences>(); if (prefs != null) prefs.GUIScaling.Value = 1; }
    }

    /// <summary>At a UI scale of 150% the login view lies on the screen and the settings panel against its
    /// right edge, where clicks at the UI scale's header and its 100% option set the scale back.</summary>
    [Fact]
    public void AtAUiScaleOf150TheWindowsLieOnTheScreenAndClicksThereSetItBack()
    {
        try
        {
            ProgramRun.Start();
            foreach (var line in new[] { "click 1620 506", "click 1620 877", "frames 2" }) ProgramRun.Command($"{line}");
            Assert.Equal(1.5f, Object.FindObjectOfType<CanvasScaler>().scaleFactor);
            var corners = new Vector3[4];
            ((RectTransform)Object.FindObjectOfType<LoginView>().transform).GetWorldCorners(corners);
            Assert.True(corners[0].x >= 0 && corners[0].y >= 0 && corners[2].x <= 1920 && corners[2].y <= 1080, $"{corners[0]} {corners[2]}");
            foreach (var line in new[] { "click 1470 490", "click 1470 967", "frames 2" }) ProgramRun.Command($"{line}");
            Assert.Equal(1f, Object.FindObjectOfType<CanvasScaler>().scaleFactor);
        }
        finally { var prefs = Injector.TryResolve<IApplicationPreferences>(); if (prefs != null) prefs.GUIScaling.Value = 1; }
    }

    /// <summary>The Clear Data popup's Open AppData Folder asks the shell to open the folder, which here
    /// runs the desktop's opener found on the PATH (a script standing in for one, which notes what it was given).</summary>
    [Fact]
    public void OpenAppDataFolderAsksTheShellToOpenIt()
    {
        var (path, opened) = Opener();
        try
        {
            ProgramRun.Start();
            ProgramRun.Command($"click ClearDataButton");
            // Clicks on the window's empty corner (no × shows there) and beside it reach nothing behind, neither
            // the region dropdown under the window nor the resolution dropdown beside it.
            ProgramRun.ClickAt(ProgramRun.Popup("Clear Data").PopupContent.Window.CloseButton);
            ProgramRun.Command($"click 1720 706");
            Assert.False(Object.FindObjectOfType<LoginView>().RegionDropdown.IsExpanded || Object.FindObjectOfType<ApplicationSettingsView>().ResolutionDropdown.IsExpanded);
            ProgramRun.Click(ProgramRun.Popup("Clear Data"), "Open AppData Folder");
            Assert.True(HeadlessPlayer.RunUntil(() => System.IO.File.Exists(opened) && System.IO.File.ReadAllText(opened) == LorsaniaFolders.LorsaniaCacheFolder + "\n", 1000, 10));
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    /// <summary>Folder Locations' Open Folder in the project menu asks the shell to open its folder too.</summary>
    [Fact]
    public void FolderLocationsOpenFolderAsksTheShellToOpenIt()
    {
        var (path, opened) = Opener();
        try
        {
            ProgramRun.OpenProjectMenu(Email, ProgramRun.CreateTenant(Email, "h62d Folders"));
            ProgramRun.ClickAt(Object.FindObjectOfType<FolderLocationPopup>().Target.Toggle);
            ProgramRun.Command($"frames 1");
            ProgramRun.ClickAt(Object.FindObjectOfType<FolderLocationView>().LorsaniaCacheFolder.OpenFolderButton);
            Assert.True(HeadlessPlayer.RunUntil(() => System.IO.File.Exists(opened) && System.IO.File.ReadAllText(opened) == LorsaniaFoldersBuilder.CacheFolder.Value + "\n", 1000, 10));
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }

    /// <summary>A script standing in for the desktop's opener, first on the PATH, which notes what it was given in the file
    /// opened; the PATH before.</summary>
    static (string path, string opened) Opener()
    {
        var (path, bin) = (Environment.GetEnvironmentVariable("PATH"), System.IO.Directory.CreateTempSubdirectory().FullName);
        var (opener, opened) = (System.IO.Path.Combine(bin, "xdg-open"), System.IO.Path.Combine(bin, "opened"));
        System.IO.File.WriteAllText(opener, $"#!/bin/sh\necho \"$1\" > {opened}\n");
        System.IO.File.SetUnixFileMode(opener, System.IO.UnixFileMode.UserRead | System.IO.UnixFileMode.UserExecute);
        Environment.SetEnvironmentVariable("PATH", bin + ":" + path);
        return (path, opened);
    }

    /// <summary>The login view's and the settings panel's parts lie one beside or below another: clicks at the
    /// region dropdown, its option and Sign in reach them (the user signs in), and the UI scale's and resolution's headers open
    /// their lists. A click beside an open list closes it and reaches nothing else.</summary>
    [Fact]
    public void ClicksAtTheLoginViewsAndTheSettingsPanelsPartsReachThem()
    {
        ProgramRun.SignIn(Email, login =>
        {
            ProgramRun.Command($"click 960 597");
            Assert.True(login.RegionDropdown.IsExpanded);
            foreach (var line in new[] { "click 960 540", "frames 1", "click 860 540" }) ProgramRun.Command($"{line}");
        });
        var (scale, resolution) = (Object.FindObjectOfType<UiScaleDropdown>().Dropdown, Object.FindObjectOfType<ApplicationSettingsView>().ResolutionDropdown);
        ProgramRun.Command($"click 1620 506");
        Assert.True(scale.IsExpanded);
        ProgramRun.Command($"click 1720 706");
        Assert.False(scale.IsExpanded || resolution.IsExpanded);
        foreach (var line in new[] { "frames 1", "click 1720 706" }) ProgramRun.Command($"{line}");
        Assert.True(resolution.IsExpanded);
    }

    /// <summary>A user input popup's fields lie one below another and its buttons within its window, and the
    /// add-tenant popup's name field above its Add button: clicks at their points (from the window's bottom left) reach them.</summary>
    [Fact]
    public void ClicksAtTheUserInputPopupsFieldsAndButtonsReachThem()
    {
        ProgramRun.Start();
        System.IO.Directory.CreateDirectory(LorsaniaFolders.LayoutsFolder);
        var login = Object.FindObjectOfType<LoginView>();
        var corners = new Vector3[4];
        void Click(WinDocky.PopupContent content, float x, float y) { ((RectTransform)content.Window.transform).GetWorldCorners(corners); ProgramRun.Command($"click {corners[0].x + x} {corners[0].y + y}"); }
        foreach (var line in new[] { "click ClearDataButton", "frames 1" }) ProgramRun.Command($"{line}");
        var popup = ProgramRun.Popup("Clear Data");
        // The camera snaps' and custom layouts' toggles, then Cancel.
        foreach (var y in new[] { 108, 97 }) Click(popup.PopupContent, 300, y);
        Assert.Equal(new[] { false, false, false, false, true, true, false }, popup.Fields.OfType<Deets.IToggleFieldView>().Select(t => t.Value.Value));
        Click(popup.PopupContent, 360, 40);
        Assert.False(popup.isActiveAndEnabled);
        foreach (var line in new[] { "click ClearDataButton", "frames 1" }) ProgramRun.Command($"{line}");
        Click(ProgramRun.Popup("Clear Data").PopupContent, 300, 97);
        Click(ProgramRun.Popup("Clear Data").PopupContent, 40, 40);
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() is { } reloaded && reloaded != login, 1000, 10));
        Assert.False(System.IO.Directory.Exists(LorsaniaFolders.LayoutsFolder));

        ProgramRun.Close();
        ProgramRun.OpenProjectMenu("i53d.tenant@example.com", ProgramRun.CreateTenant("i53d.tenant@example.com", "i53d Docks"));
        // The add-tenant toggle has its own place, where a click opens its popup: a second tenant is added by point.
        ProgramRun.ClickAt(GameObject.Find("TenantAddPopup").transform);
        TenantAddView add = null;
        Assert.True(HeadlessPlayer.RunUntil(() => (add = Object.FindObjectOfType<TenantAddView>()) != null, 1000, 10));
        // Add with no name is refused; the name field takes a click, then Add makes the tenant.
        Click(add.PopupContent, 200, 40);
        Click(add.PopupContent, 200, 120);
        Assert.True(add.TenantNameInput.Input.isFocused);
        ProgramRun.Command($"type TenantNameInput i53d Pier");
        Click(add.PopupContent, 200, 40);
        Assert.True(HeadlessPlayer.RunUntil(() => Injector.Resolve<ITenantSettings>().CurrentTenant.Value.tenantName == "i53d Pier", 1000, 10));
    }

    /// <summary>At 1280 x 720, chosen on the login menu, the project menu is its 1920 x 1080 layout scaled by 2/3:
    /// clicks at its Create tab's and Create button's points so scaled create the project typed, which opens in the project scene.</summary>
    [Fact]
    public void At1280x720AProjectIsCreatedAtTheProjectMenusScaledPoints()
    {
        const string email = "h71b.scaled@example.com";
        try
        {
            ProgramRun.OpenProjectMenu(email, ProgramRun.CreateTenant(email, "h71b Yard"), login =>
            {
                ProgramRun.Command($"choose ResolutionDropdown 2");
                Assert.Equal((1280, 720), (Screen.width, Screen.height));
                login.SigninButton.onClick.Invoke();
            });
            foreach (var line in new[] { "click 200 666", "type ProjectNameInputField h71b Pier", "click 222 486" }) ProgramRun.Command($"{line}");
            var projects = Injector.Resolve<ProjectControllerPC>();
            Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "h71b Pier" && !projects.IsLoadingScene
                && Object.FindObjectsOfType<Zenject.SceneContext>().Any(c => c.gameObject.scene.name == IScenes.ProjectScene), 3000, 10));
        }
        finally { Screen.SetResolution(1920, 1080, FullScreenMode.Windowed); }
    }

    /// <summary>Keys reach a user input popup: Escape presses the Clear Data popup's Cancel, which closes it, and
    /// Return its Accept, which clears the custom layouts chosen and reloads.</summary>
    [Fact]
    public void EscapeCancelsTheClearDataPopupAndReturnAcceptsIt()
    {
        ProgramRun.Start();
        System.IO.Directory.CreateDirectory(LorsaniaFolders.LayoutsFolder);
        var login = Object.FindObjectOfType<LoginView>();
        foreach (var line in new[] { "click ClearDataButton", "frames 1" }) ProgramRun.Command($"{line}");
        var popup = ProgramRun.Popup("Clear Data");
        foreach (var line in new[] { "key Escape", "frames 2" }) ProgramRun.Command($"{line}");
        Assert.False(popup.isActiveAndEnabled);
        foreach (var line in new[] { "click ClearDataButton", "frames 1", "choose Toggle#6 1", "key Return", "frames 2" }) ProgramRun.Command($"{line}");
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<LoginView>() is { } reloaded && reloaded != login, 1000, 10));
        Assert.False(System.IO.Directory.Exists(LorsaniaFolders.LayoutsFolder));
    }

    /// <summary>Signs in, goes offline from the login menu to the project menu and opens the offline testing scene over
    /// it; the testing panel.</summary>
    static OfflineTestingController OpenTestingPanel(string email)
    {
        ProgramRun.SignIn(email).OfflineButton.onClick.Invoke();
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !projects.IsLoadingScene, 1000, 10));
        UnityEngine.SceneManagement.SceneManager.LoadScene(Player.Scenes.Testing, UnityEngine.SceneManagement.LoadSceneMode.Additive);
        HeadlessPlayer.Frames(5);
        return Object.FindObjectOfType<OfflineTestingController>();
    }

    static T Field<T>(object target, string name) => (T)typeof(OfflineTestingController).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(target);

    /// <summary>Offline, the testing panel unlocks for the signed-in user and lists the project it
    /// creates, which opens in the project scene; leaving it returns to the menu.</summary>
    [Fact]
    public void TheOfflineTestingPanelCreatesAProjectThatItListsAndOpens()
    {
        var panel = OpenTestingPanel("i11d.testing@example.com");
        var dropdown = Field<TMPro.TMP_Dropdown>(panel, "_dropdown");
        Assert.True(Field<CanvasGroup>(panel, "_canvasGroup").interactable);
        Assert.Equal("i11d.testing@example.com", Field<TMPro.TextMeshProUGUI>(panel, "_userText").text);
        Field<TMPro.TMP_InputField>(panel, "_projectNameInput").text = "i11d Offline";
        Field<Button>(panel, "_createButton").onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => dropdown.options.Any(o => o.text == "i11d Offline"), 1000, 10));
        var projects = Injector.Resolve<ProjectControllerPC>();
        Assert.True(HeadlessPlayer.RunUntil(() => projects.ProjectData?.name == "i11d Offline" && !projects.IsLoadingScene, 1000, 10));
        Assert.Contains(Object.FindObjectsOfType<Zenject.SceneContext>(), c => c.gameObject.scene.name == IScenes.ProjectScene);
        HeadlessPlayer.Frames(5);

        // Offline, leaving the project returns to the menu, with no tenant list cached from an earlier start.
        Object.FindObjectOfType<ExitProjectView>().BackToMainMenuButton.onClick.Invoke();
        Assert.True(HeadlessPlayer.RunUntil(() => Object.FindObjectOfType<ProjectMenuView>() != null && !projects.IsLoadingScene, 1000, 10));
    }
}
