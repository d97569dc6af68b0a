/*
 * Binds the camera mode panel's toggles to the shared camera mode. The orbit toggle writes Orbit
 * or Normal into the control mode. Mode changes write back to the toggle and show the orthographic
 * toggle only in Orbit. The panel object's active state follows IsModeViewVisible.
 */
using UnityEngine;
using UnityEngine.UI;

public class CameraModeView : MonoBehaviour
{
    [Inject] public readonly ICameraMode CameraMode;
    
    [field: SerializeField]
    public Toggle OrbitToggle { get; private set; }
    
    [field: SerializeField]
    public Toggle OrthographicToggle { get; private set; }

    protected virtual void Awake()
    {
        OnControlModeChanged(CameraMode.ControlMode.Value);
        
        OrbitToggle.onValueChanged.AddListener(OnOrbitToggled);
        CameraMode.ControlMode.OnValueChangedTo += OnControlModeChanged;
        OrthographicToggle.Bind(CameraMode.IsOrthographic);
        CameraMode.IsModeViewVisible.OnValueChangedTo += gameObject.SetActive;
    }
    
    protected virtual void OnDestroy()
    {
        CameraMode.ControlMode.OnValueChangedTo -= OnControlModeChanged;
        OrthographicToggle.UnBind(CameraMode.IsOrthographic);
        CameraMode.IsModeViewVisible.OnValueChangedTo -= gameObject.SetActive;
    }
    
    private void OnOrbitToggled(bool value)
    {
        CameraMode.ControlMode.Value = value ? CameraControlMode.Orbit : CameraControlMode.Normal;
    }
    
    private void OnControlModeChanged(CameraControlMode mode)
    {
        bool isOrbit = mode == CameraControlMode.Orbit;
        
        // The listener is detached around the isOn write so the model-driven update does not call
        // OnOrbitToggled and write the mode back, which would turn Pan into Normal.
        OrbitToggle.onValueChanged.RemoveListener(OnOrbitToggled);
        OrbitToggle.isOn = isOrbit;
        OrbitToggle.onValueChanged.AddListener(OnOrbitToggled);
        OrthographicToggle.gameObject.SetActive(isOrbit);
    }
}
