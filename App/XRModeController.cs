using System;
using System.Collections;
using Zenject;
using Esri.ArcGISMapsSDK.Components;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Management;
using UnityEngine.InputSystem.UI;
using VALVIDEX.Placement;

/// <summary>
/// Owns the XR session lifecycle: starts XR when a toggle is dropped, stops it on untoggle or
/// dispose, and restores the desktop camera state saved on entry.
/// </summary>
public class XRModeController : IDisposable
{
    public readonly IXRModeData Data;

    public readonly IXRModeSelection Selection;

    public readonly IXRPlayer XRPlayer;

    public readonly ICoroutineRunner CoroutineRunner;

    public readonly ICamera.GetCameraDelegate GetCamera;

    public readonly IMainCamera MainCamera;

    public readonly ICameraMode CameraMode;

    public readonly IKeyInputManager KeyInputManager;

    public readonly IPreferences Preferences;

    private CameraControlMode _previousMode;

    private VbTransform _previousCameraPoint;

    private bool _previousScreenMode;

    private bool _disposed;

    /// <summary>
    /// Controls the XR mode (VR play area) state.
    /// </summary>
    public XRModeController(IXRModeData data, IXRModeSelection selection, IXRPlayer xRPlayer, ICoroutineRunner coroutineRunner,
        ICamera.GetCameraDelegate getCamera, IMainCamera mainCamera, ICameraMode cameraMode, IKeyInputManager keyInputManager,
        IPreferences preferences)
    {
        Data = data;
        Selection = selection;
        XRPlayer = xRPlayer;
        CoroutineRunner = coroutineRunner;
        GetCamera = getCamera;
        CameraMode = cameraMode;
        KeyInputManager = keyInputManager;
        Preferences = preferences;

        // Subscribe to teleport activation event.
        XRPlayer.OnTeleportActivated += OnTeleportActived;

        // Toggling while XR is active exits XR; otherwise the toggle state drives the selection.
        Data.XRModeToggled.OnValueChanged += OnXRModeToggled;
        Data.OnXRModeDropped += InitializeXRMode;
        MainCamera = mainCamera;
    }

    public void Dispose()
    {
        _disposed = true;
        // Unsubscribe to teleport activation event.
        XRPlayer.OnTeleportActivated -= OnTeleportActived;

        Data.XRModeToggled.OnValueChanged -= OnXRModeToggled;
        Data.OnXRModeDropped -= InitializeXRMode;
        // Stops the XR loader even if the session is mid-initialisation, so a disposed scene never
        // leaves subsystems running.
        StopXR();

        // Change back to previous mode.
        if (Data.XRModeActive)
        {
            // Only restore when XR was active; otherwise _previousMode may never have been
            // captured.
            CameraMode.ControlMode.Value = _previousMode;
        }
    }

    /// <summary>
    /// Event listener for XRPlayer teleportation state.
    /// </summary>
    /// <param name="isTeleporting">Teleport activation trigger state.</param>
    private void OnTeleportActived(bool isTeleporting)
    {
        if (isTeleporting)
        {
            // Deferred and de-duplicated, so repeated teleport presses in one frame rebuild the
            // collider list once.
            DelayCall.AddUnique(RebuildTeleportColliders);
        }
    }

    private void RebuildTeleportColliders()
    {
        ArcGISMapComponent mapComponent = GisExtensions.ArcGISMapComponent;

        // Disabled while the collider list is rebuilt.
        TeleportationArea teleportationArea = mapComponent.gameObject.GetOrAddComponent<TeleportationArea>();
        teleportationArea.enabled = false;

        // Allow all interaction layers and collect every collider under the map.
        teleportationArea.interactionLayers = -1;
        teleportationArea.colliders.Clear();
        // Includes inactive children, since map tiles may be disabled at rebuild time and later
        // shown.
        teleportationArea.GetComponentsInChildren(true, teleportationArea.colliders);

        // Get rid of triggers.
        teleportationArea.colliders.RemoveAll(col => col.isTrigger);
        // Re-enabling registers the area again with the new collider list.
        teleportationArea.enabled = true;
    }

    private void OnXRModeToggled()
    {
        if (Data.XRModeActive)
        {
            ExitXRMode();
        }
        else if (Data.XRModeToggled)
        {
            Selection.Add(Data.XRToggle);
        }
        else
        {
            Selection.Clear();
        }
    }

    private void InitializeXRMode(VbTransform transform)
    {
        // Marked active before the loader finishes, so a toggle change during initialisation
        // routes to ExitXRMode.
        Data.XRModeActive.Value = true;
        CoroutineRunner.StartCoroutine(InitializeXRCoroutine(transform));
        Selection.Clear();
    }

    private IEnumerator InitializeXRCoroutine(VbTransform transform)
    {
        // Initializes XR.
        yield return XRGeneralSettings.Instance.Manager.InitializeLoader();

        // Exit or dispose happened while the loader was initialising; release it instead of entering.
        if (_disposed || !Data.XRModeActive)
        {
            StopXR();
            yield break;
        }

        // Check XR device.
        if (XRGeneralSettings.Instance.Manager.activeLoader != null)
        {
            EnterXRMode(transform);
            XRGeneralSettings.Instance.Manager.StartSubsystems();
        }
        else
        {
            Log.Message("No XR detected");
            // Without a device, clears the toggled and active flags so the toggle returns to off; the active flag first, as
            // nothing was entered, so the reset's toggle change exits nothing (no camera mode was saved to restore).
            Data.XRModeActive.Value = false;
            Data.Reset();
        }
    }

    private void EnterXRMode(VbTransform transform)
    {
        // Captured before the mode switch so exit can return the desktop camera to this pose.
        _previousCameraPoint = GetCamera().GetCameraTransform();
        _previousMode = CameraMode.ControlMode.Value;
        CameraMode.ControlMode.Value = CameraControlMode.XRMode;
        CameraMode.IsModeViewVisible.Value = false;

        ISceneRaycaster.IsVR = true;

        _previousScreenMode = MainCamera.FullScreen;
        MainCamera.FullScreen = true;
        // The desktop camera is disabled so it does not render alongside the headset rig.
        MainCamera.Camera.enabled = false;

        XRPlayer.Show(transform);

        // Desktop UI input is turned off while in VR and turned back on by ExitXRMode.
        if (EventSystem.current.gameObject.TryGetComponent<InputSystemUIInputModule>(out var inputSystemUIInputModule))
        {
            inputSystemUIInputModule.enabled = false;
        }

        RebuildTeleportColliders();
    }

    private void ExitXRMode()
    {
        // Guards against double exit, since Data.Reset below re-fires the toggle change.
        if (!Data.XRModeActive) { return; }

        Data.XRModeActive.Value = false;
        // Change back to previous mode.
        CameraMode.IsModeViewVisible.Value = true;
        // Avoids restoring XRMode itself if entry was somehow repeated.
        if (_previousMode != CameraControlMode.XRMode)
        {
            CameraMode.ControlMode.Value = _previousMode;
        }

        ISceneRaycaster.IsVR = false;

        MainCamera.FullScreen = _previousScreenMode;
        MainCamera.Camera.enabled = true;

        XRPlayer.Hide();

        if (EventSystem.current.gameObject.TryGetComponent<InputSystemUIInputModule>(out var inputSystemUIInputModule))
        {
            inputSystemUIInputModule.enabled = true;
        }

        // Restore FOV.
        Preferences.CameraFov.InvokeOnValueChanged();

        // default means no pose was saved, e.g. XR never entered.
        if (_previousCameraPoint != default)
        {
            GetCamera().FocusToCameraLocation(_previousCameraPoint.Position, _previousCameraPoint.Rotation);
            _previousCameraPoint = default;
        }

        Data.Reset();
        StopXR();
    }

    private void StopXR()
    {
        // Stops VR mode.
        if (XRGeneralSettings.Instance.Manager.activeLoader != null)
        {
            XRGeneralSettings.Instance.Manager.StopSubsystems();
            XRGeneralSettings.Instance.Manager.DeinitializeLoader();
        }
    }
}
