/*
 * Renders screenshots into temporary render textures and moves the ArcGIS camera to given
 * locations. Each CreateScreenshot overload gets a texture and passes it to Render. In the
 * completion callback it hands the camera transform and texture to the caller, then releases the
 * texture, so the texture is usable only during that callback. Render switches the main camera to
 * full screen and points the scene view's output at the texture, then restores everything one
 * frame later in a coroutine.
 */
using System.Collections;
using System.Collections.Generic;
using VALVIDEX.Utility;
using Esri.ArcGISMapsSDK.Components;
using Esri.HPFramework;
using UnityEngine;
using UnityEngine.Experimental.Rendering;
using UnityEngine.Rendering;

/// <summary>
/// Represents a component which can create screenshots.
/// </summary>
[DisallowMultipleComponent]
[RequireComponent(typeof(HPTransform))]
public class VBArcGISCameraComponent : InstanceBehaviour<VBArcGISCameraComponent>,
    ICamera,
    IComponent,
    IHasTransform
{
    public static readonly EventfulValue<int> ScreenshotWidth = LocalPrefs.Int.Get("ScreenshotWidth", 7680);

    public static readonly EventfulValue<int> ScreenshotHeight = LocalPrefs.Int.Get("ScreenshotHeight", 4320);

    public static System.Action<Unity.Mathematics.double3> onCameraFocusTarget;
    
    private ArcGISCameraComponent _arcGISCameraComponent;

    private IMainCamera _mainCamera;
    private IOverlayCamera _overlayCamera;
    private IDashboardData _dashboardData;

    static VBArcGISCameraComponent()
    {
        // Runs on every assignment before the value is stored, so 10000 becomes 8192 and 50
        // becomes 128.
        ScreenshotWidth.OnValueChanging += (ref int value) => value = Mathf.Clamp(value, 128, 8192);
        ScreenshotHeight.OnValueChanging += (ref int value) => value = Mathf.Clamp(value, 128, 8192);
    }

    protected virtual void OnEnable()
    {
        // This only logs; enabling continues and the dependencies are still resolved.
        if (!TryGetComponent(out _arcGISCameraComponent))
        {
            Debug.LogError("VBArcGISCameraComponent must be attached to a ArcGISCameraComponent");
        }

        Injector.Resolve(ref _mainCamera);
        Injector.Resolve(ref _overlayCamera);
        Injector.Resolve(ref _dashboardData);
    }

    public void CreateScreenshot(bool includeOverlay, ICamera.CreateScreenshotDelegate onCreated)
    {
        RenderTexture render = GetTemporaryRenderTexture((int) ScreenshotWidth, (int) ScreenshotHeight);

        Render(render, includeOverlay, () =>
        {
            onCreated.Invoke(transform.From(), render);
            // Released right after the callback returns, so callers must read or copy the texture
            // inside it.
            RenderTexture.ReleaseTemporary(render);
        });
    }

    public void CreateScreenshot(int width, int height, ICamera.CreateScreenshotDelegate onCreated)
    {
        RenderTexture render = GetTemporaryRenderTexture(width, height);

        Render(render, false, () =>
        {
            onCreated.Invoke(transform.From(), render);
            RenderTexture.ReleaseTemporary(render);
        });
    }

    public void CreateScreenshot(int width, int height, IProjectObject projectObject, List<int> instanceIds, ICamera.CreateScreenshotDelegate onCreated)
    {
        // The listed instances are shown before rendering; the UnHide(7000) call in the completion
        // callback undoes this.
        projectObject.ModelLinker.SetInstancesShown(7000, instanceIds, true);
        projectObject.ModelLinker.ApplyImmediately();
        
        // The original layers are recorded before the whole hierarchy moves to the Screenshot
        // layer, and are reapplied afterwards. With the culling mask limited to that layer, only
        // this object appears in the render.
        List<int> layers = ObjectPool.AcquireList<int>(0);
        projectObject.transform.GetLayersRecursive(layers);
        
        int screenshotLayer = LayerMask.NameToLayer("Screenshot");
        projectObject.transform.SetLayersRecursive(screenshotLayer);
        
        Camera camera = _mainCamera.Camera;
        
        int cullingMask = camera.cullingMask;
        camera.cullingMask = 1 << screenshotLayer;
        
        // Clear flags, background colour and culling mask are saved here and restored first in the
        // callback, before the caller receives the texture.
        CameraClearFlags flags = camera.clearFlags;
        camera.clearFlags = CameraClearFlags.SolidColor;

        Color backgroundColor = camera.backgroundColor;

        camera.backgroundColor = new Color(0.35f, 0.35f, 0.35f, 0.5f);

        RenderTexture render = GetTemporaryRenderTexture(width, height);

        Render(render, false, () =>
        {
            camera.backgroundColor = backgroundColor;
            camera.cullingMask = cullingMask;
            camera.clearFlags = flags;
            
            projectObject.transform.SetLayersRecursive(layers);
            
            ObjectPool.Release(layers);
            
            projectObject.ModelLinker.UnHide(7000);
            
            onCreated.Invoke(transform.From(), render);
            RenderTexture.ReleaseTemporary(render);
        });
    }

    private static RenderTexture GetTemporaryRenderTexture(int width, int height)
    {
        return RenderTexture.GetTemporary(width, height,
            32,
            GraphicsFormat.R8G8B8A8_SRGB,
            RenderingPipelineUtils.GetRenderPipelineAntiAliasing());
    }

    public void Render(RenderTexture texture, bool includeOverlay, System.Action onComplete)
    {
        if (includeOverlay)
        {
            // Overlay mode also fits the dashboard view to the texture size. The appended handler
            // resets it after the caller's completion work has run.
            _dashboardData.ParentViewToOverlay(texture.width, texture.height);

            onComplete += () =>
            {
                _dashboardData.ResetViewTransform();
            };
        }

        SceneViewArea.SetCameraRenderTexture(texture);

        // The overlay camera's earlier enabled state is kept so the coroutine restores it instead
        // of forcing it on or off.
        bool wasOverlayCameraEnabled = _overlayCamera.Camera.enabled;
        _overlayCamera.Camera.enabled = includeOverlay;

        _mainCamera.FullScreen = true;

        IEnumerator CreateScreenshotTask()
        {
            // Waiting one frame lets that frame render with the full-screen viewport into the
            // texture before everything is switched back.
            yield return null;

            _mainCamera.FullScreen = false;
            SceneViewArea.SetCameraRenderTexture(null);

            _overlayCamera.Camera.enabled = wasOverlayCameraEnabled;

            onComplete?.Invoke();
        }

        StartCoroutine(CreateScreenshotTask());
    }

    public void FocusToCameraLocation(VbPosition position, VbRotation rotation)
    {
        ArcGISLocationComponent locationComponent = GetComponent<ArcGISLocationComponent>();
        
        // Position and rotation go onto the location component, then the ArcGIS camera is updated
        // immediately rather than on its next frame.
        locationComponent.Position = position.ToArcGISPoint();
        locationComponent.Rotation = rotation.ToArcGISRotation();
        _arcGISCameraComponent.Update();
    }

    public VbTransform GetCameraTransform()
    {
        return transform.From();
    }

    public float GetOrthographicSize()
    {
        return _mainCamera.Camera.orthographicSize;
    }
}
