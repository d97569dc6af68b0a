/*
 * Links a UI toggle to XR mode. A user change writes XRModeToggled in the shared data. The reset
 * event sets the toggle's visual state without notifying listeners, so it does not feed back into
 * that value. The component registers itself as the shared XRToggle in Awake and clears that
 * reference in OnDestroy. It cannot be interacted with while interactive mode is active.
 */
using Zenject;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using UnityEngine;
using UnityEngine.UI;
using VALVIDEX.Placement;

[RequireComponent(typeof(Toggle))]
public class XRModeToggle : MonoBehaviour, ISelectable
{
    [Inject]
    public readonly IXRModeData Data;

    [Inject]
    public readonly IInteractiveMenuData InteractiveMenuData;

    public string SelectableName => "XR";
    public string SelectableType => "XR Mode";

    private TBToggle _toggle;

    private void Awake()
    {
        _toggle = GetComponent<TBToggle>();
        _toggle.onValueChanged.AddListener(OnToggleValueChanged);

        // Bind events here.
        Data.OnResetToggle += ResetToggle;
        Data.XRToggle.SetValue(this);
        InteractiveMenuData.InteractiveModeActive.OnValueChangedTo += OnInteractiveModeActive;

        // Applies the current interactive-mode state and flags straight away, so the toggle starts
        // in sync instead of waiting for the first change.
        OnInteractiveModeActive(InteractiveMenuData.InteractiveModeActive);
        ResetToggle();
    }

    private void OnDestroy()
    {
        _toggle.onValueChanged.RemoveListener(OnToggleValueChanged);
        InteractiveMenuData.InteractiveModeActive.OnValueChangedTo -= OnInteractiveModeActive;
        Data.OnResetToggle -= ResetToggle;
        Data.XRToggle.SetValue(null);
    }

    private void OnInteractiveModeActive(bool isActive)
    {
        _toggle.SetInteractable(!isActive);
    }

    private void OnToggleValueChanged(bool isOn)
    {
        Data.XRModeToggled.SetValue(isOn);
    }

    private void ResetToggle()
    {
        // Shows the toggle as on while either flag is true, for example after a drop has made XR
        // active.
        _toggle.SetIsOnWithoutNotify(Data.XRModeToggled || Data.XRModeActive);
    }
}
