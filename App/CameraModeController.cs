/*
 * Keeps the scene's camera behaviours in step with the shared camera mode. The constructor
 * subscribes to control-mode changes, orthographic changes and the GIS data setup event, and
 * Dispose removes those three handlers. Once project GIS data is set up, Initialize moves any mode
 * other than Normal or Orbit back to Normal and applies the current mode. Each mode change
 * disables both controllers, enables the one matching the mode, then reapplies the projection, so
 * the camera is orthographic only while orbiting.
 */
using System;
using UnityEngine;

public class CameraModeController : IDisposable
{
    public readonly NormalModeGetter NormalMode;
    public readonly IMainCamera MainCamera;
    public readonly IOrbitCamera OrbitMode;
    public readonly ICameraMode CameraMode;
    public readonly IGisLayerController GisLayerController;

    public CameraModeController(NormalModeGetter normalMode, IMainCamera mainCamera, IOrbitCamera orbitMode, ICameraMode cameraMode, IGisLayerController gisLayerController)
    {
        NormalMode = normalMode;
        MainCamera = mainCamera;
        OrbitMode = orbitMode;
        CameraMode = cameraMode;
        GisLayerController = gisLayerController;

        CameraMode.ControlMode.OnValueChangedTo += OnControlModeChanged;
        CameraMode.IsOrthographic.OnValueChangedTo += ApplyOrthographicMode;
        GisLayerController.OnProjectGisDataSetup += Initialize;
    }

    public void Dispose()
    {
        CameraMode.ControlMode.OnValueChangedTo -= OnControlModeChanged;
        CameraMode.IsOrthographic.OnValueChangedTo -= ApplyOrthographicMode;
        GisLayerController.OnProjectGisDataSetup -= Initialize;
    }

    public void Initialize(object _)
    {
        CameraControlMode controlMode = CameraMode.ControlMode.Value;

        // Pan or any other stored value is rewritten to Normal here.
        if (controlMode != CameraControlMode.Normal && controlMode != CameraControlMode.Orbit)
        {
            CameraMode.ControlMode.Value = CameraControlMode.Normal;
        }

        // Called directly so the behaviours are set up even when the value did not change and no
        // change event fired.
        OnControlModeChanged(CameraMode.ControlMode.Value);
    }

    private void OnControlModeChanged(CameraControlMode mode)
    {
        OrbitMode.enabled = false;

        // Fetched on each change; when it returns null the method returns with orbit already
        // disabled and the projection left as it was.
        Behaviour normalMode = NormalMode();

        if (normalMode == null)
        {
            return;
        }

        normalMode.enabled = false;

        switch (mode)
        {
            // A restored view state names the mode that is not orbit Pan (as the touch controls do).
            case CameraControlMode.Pan:
            case CameraControlMode.Normal:
                normalMode.enabled = true;
                break;
            case CameraControlMode.Orbit:
                OrbitMode.enabled = true;
                break;
        }

        ApplyOrthographicMode(CameraMode.IsOrthographic.Value);
    }

    private void ApplyOrthographicMode(bool isOrthographic)
    {
        MainCamera.Camera.orthographic = isOrthographic && CameraMode.ControlMode.Value == CameraControlMode.Orbit;
    }

    public delegate Behaviour NormalModeGetter();
}
