/*
 * Sizes the main camera's viewport every frame and follows the field-of-view and video-resolution
 * preferences. Awake applies the current preference values at once and subscribes, and OnDestroy
 * unsubscribes. Update chooses a viewport in priority order: the whole screen when FullScreen is
 * set; otherwise, if a scene view area exists, a letterboxed rect matching the preferred video
 * aspect when AspectRatioMode is on; otherwise the scene view area's own rect. With no scene view
 * area and no full-screen request, the viewport is left unchanged.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using WinDocky;

public class MainCamera : BaseCamera, IMainCamera
{
    [Inject] public readonly IPreferences Preferences;

    public bool FullScreen { get; set; }
    public bool AspectRatioMode { get; set; }

    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        Preferences.CameraFov
            .InvokeAndRegisterOnValueChanged(OnFovChanged);

        Preferences.VideoWidth
            .InvokeAndRegisterOnValueChanged(OnVideoResolutionChanged);

        Preferences.VideoHeight
            .InvokeAndRegisterOnValueChanged(OnVideoResolutionChanged);
    }

    protected virtual void OnDestroy()
    {
        Preferences.CameraFov.OnValueChanged -= OnFovChanged;
        Preferences.VideoWidth.OnValueChanged -= OnVideoResolutionChanged;
        Preferences.VideoHeight.OnValueChanged -= OnVideoResolutionChanged;
    }

    private void OnVideoResolutionChanged()
    {
        // Resolution changes matter only while the aspect ratio is forced; otherwise Update keeps
        // using the plain scene-view rect.
        if (AspectRatioMode)
        {
            ApplyAspectRatio(Preferences.VideoWidth.Value, Preferences.VideoHeight.Value);
        }
    }

    private void OnFovChanged()
    {
        Camera.fieldOfView = Preferences.CameraFov.Value;
    }

    protected virtual void Update()
    {
        if (FullScreen)
        {
            // FullScreen mode.
            SetFullScreenCameraRect();
            return;
        }

        if (SceneViewArea.Instance == null)
        {
            return;
        }

        if (AspectRatioMode)
        {
            ApplyAspectRatio(Preferences.VideoWidth.Value, Preferences.VideoHeight.Value);
            return;
        }

        SetSceneViewCameraRect();
    }

    #endregion MonoBehaviour

    public void ForceAspectRatio(bool isOn)
    {
        AspectRatioMode = isOn;
        // The bars are updated at once, so they appear or disappear without waiting for the next
        // ApplyAspectRatio.
        SceneViewArea.Instance?.UpdateAspectRatioBars();
    }

    /// <summary>
    /// Force SceneViewArea render to be at specified aspect ratio and adjust the camera.
    /// </summary>
    /// <param name="targetWidth">Target aspect width.</param>
    /// <param name="targetHeight">Target aspect height.</param>
    private void ApplyAspectRatio(float targetWidth, float targetHeight)
    {
        if (SceneViewArea.Instance == null)
        {
            return;
        }

        Rect renderRect = SceneViewArea.Instance.Transform.GetWorldRect()
            .Expand(1) // in case offscreen.
            ;

        // For example, a 1920x1080 preference gives t ≈ 1.78. A 1000x800 area has a ratio of 1.25,
        // so it takes the else branch: the height becomes 1000 / 1.78 = 562.5, centred with 118.75
        // above and below.
        float t = targetWidth / targetHeight;
        Rect target;
        if (renderRect.width / renderRect.height > t)
        {
            // screen is wider, adjust width
            float adjustedWidth = renderRect.height * t;
            float diff = (renderRect.width - adjustedWidth) * 0.5f;
            target = new Rect(renderRect.x + diff, renderRect.y, adjustedWidth, renderRect.height);
        }
        else
        {
            // screen is taller, adjust height
            float adjustedHeight = renderRect.width / t;
            float diff = (renderRect.height - adjustedHeight) * 0.5f;
            target = new Rect(renderRect.x, renderRect.y + diff, renderRect.width, adjustedHeight);
        }

        Rect canvasPixelRect = SceneViewArea.Instance.Transform.GetParentCanvas().rootCanvas.pixelRect;
        // The pixel rect is expressed relative to the root canvas's pixel rect, giving the
        // normalized 0..1 viewport that Camera.rect takes.
        Camera.rect = target.InverseLerp(canvasPixelRect);
        SceneViewArea.Instance.UpdateAspectRatioBars();
    }

    private void SetFullScreenCameraRect()
    {
        Camera.rect = new Rect(0, 0, 1, 1);
    }

    private void SetSceneViewCameraRect()
    {
        Rect renderRect = SceneViewArea.Instance.Transform.GetWorldRect()
            .Expand(1) // in case offscreen.
            ;
        Rect canvasPixelRect = SceneViewArea.Instance.Transform.GetParentCanvas().rootCanvas.pixelRect;
        Camera.rect = renderRect.InverseLerp(canvasPixelRect);
    }
}
