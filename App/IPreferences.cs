/*
 * Exposes local user preferences as typed entries: camera movement speeds and field of view,
 * display toggles, screenshot and video capture settings, and mouse inversion.
 */
using static LocalPrefs;

public interface IPreferences
{
    ILocalPref<float> Bump { get; }
    ILocalPref<float> Rotate { get; }
    ILocalPref<float> Step { get; }
    ILocalPref<float> Zoom { get; }
    ILocalPref<float> Boost { get; }
    ILocalPref<float> CameraFov { get; }
    ILocalPref<float> DefaultObjectRotation { get; }
    ILocalPref<bool> OrbitCameraShowPivot { get; }
    ILocalPref<bool> SmoothScrolling { get; }
    ILocalPref<bool> ScreenshotIncludeOverlay { get; }
    ILocalPref<bool> VideoIncludeOverlay { get; }
    /// <summary>
    /// The codec type comes from the FFmpeg.AutoGen binding, so this setting uses that library's
    /// enum directly.
    /// </summary>
    ILocalPref<FFmpeg.AutoGen.VideoCodec> VideoCodec { get; }
    ILocalPref<int> VideoWidth { get; }
    ILocalPref<int> VideoHeight { get; }
    ILocalPref<int> VideoQuality { get; }
    ILocalPref<int> VideoFrameRate { get; }
    ILocalPref<int> VideoMaxFrameDelayMilliseconds { get; }
    ILocalPref<bool> VideoImageSequence { get; }
    ILocalPref<bool> InvertMouseY { get; }
}
