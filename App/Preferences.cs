/*
 * Holds the app's locally stored settings, each an ILocalPref read from a key made of a shared
 * prefix and a setting name, with a default used when nothing is stored. Most prefs are created as
 * the object is built. The per-project default rotation is created on first access instead,
 * because its key ends with the project data GUID taken from the injected project controller. The
 * constructor also installs a range clamp on the zoom value.
 */
using Deets;
using static LocalPrefs;
using FFmpeg.AutoGen;
using System;
using UnityEngine;
using static LocalPrefs.Enum<FFmpeg.AutoGen.VideoCodec>;
using static LocalPrefs.Float;
using static LocalPrefs.Int;
using LocalisationUnits;
using static UnityEngine.Mathf;

public class Preferences : IPreferences
{
    /// <summary>
    /// Every key below starts with this same text, written out in full rather than built from this
    /// constant.
    /// </summary>
    public const string PrefKeyPrefix = "PreferencesViewController.";

    public ILocalPref<float> Bump { get; } = Float.Get("PreferencesViewController.Bump", .5f);
    public ILocalPref<float> Step { get; } = Float.Get("PreferencesViewController.Step", 1f);
    public ILocalPref<float> Rotate { get; } = Float.Get("PreferencesViewController.Rotate", 5f);
    public ILocalPref<float> Zoom { get; } = Float.Get("PreferencesViewController.Zoom", .1f);
    public ILocalPref<float> Boost { get; } = Float.Get("PreferencesViewController.Boost", 2f);
    public ILocalPref<bool> OrbitCameraShowPivot { get; } = Bool.Get("PreferencesViewController.OrbitCameraShowPivot", true);
    public ILocalPref<bool> SmoothScrolling { get; } = Bool.Get("PreferencesViewController.SmoothScrolling", true);
    public ILocalPref<float> CameraFov { get; } = Float.Get("PreferencesViewController.CameraFov", 40f);

    public ILocalPref<bool> ScreenshotIncludeOverlay { get; } = Bool.Get("PreferencesViewController.ScreenshotIncludeOverlay", false);

    public ILocalPref<bool> VideoIncludeOverlay { get; } = Bool.Get("PreferencesViewController.VideoIncludeOverlay", false);
    /// <summary>
    /// The default here is the enum's zero value.
    /// </summary>
    public ILocalPref<VideoCodec> VideoCodec { get; } = Enum<VideoCodec>.Get("PreferencesViewController.VideoCodec", default);
    public ILocalPref<int> VideoWidth { get; } = Int.Get("PreferencesViewController.VideoWidth", 1920);
    public ILocalPref<int> VideoHeight { get; } = Int.Get("PreferencesViewController.VideoHeight", 1080);
    public ILocalPref<int> VideoQuality { get; } = Int.Get("PreferencesViewController.VideoQuality", 1);
    public ILocalPref<int> VideoFrameRate { get; } = Int.Get("PreferencesViewController.VideoFrameRate", 24);
    public ILocalPref<int> VideoMaxFrameDelayMilliseconds { get; } = Int.Get("PreferencesViewController.VideoMaxFrameDelayMilliseconds", 5000);
    public ILocalPref<bool> VideoImageSequence { get; } = Bool.Get("PreferencesViewController.VideoImageSequence", false);

    /// <summary>
    /// The key is built and cached on the first read, so that read must come after the controller
    /// is assigned. A later change of ProjectDataGuid does not rebind this pref to a new key.
    /// </summary>
    public ILocalPref<float> DefaultObjectRotation => _defaultObjectRotation ??= Float.Get("PreferencesViewController.DefaultObjectRotation" + ProjectController.ProjectDataGuid, 0f);
    private ILocalPref<float> _defaultObjectRotation;

    public ILocalPref<bool> InvertMouseY { get; } = Bool.Get("PreferencesViewController.InvertMouseY", false);

    public readonly IProjectController ProjectController;

    public Preferences(IProjectController projectController)
    {
        ProjectController = projectController;
        // The handler gets the incoming value by reference and rewrites it, so setting 0 yields
        // 0.01 and setting 3 yields 1. The lambda is static and captures nothing.
        Zoom.OnValueChanging += static (ref float value) => value = Clamp(value, .01f, 1f);
    }
}
