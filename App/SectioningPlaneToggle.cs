/*
 * Keeps a UI toggle and the PlaneToolEnabled setting in step both ways. User clicks write the
 * setting, and setting changes update the toggle without firing its listener, so the two never
 * feed back into each other.
 */
using UnityEngine;

public class SectioningPlaneToggle : MonoBehaviour
{
    [field: SerializeField]
    public TBToggle Toggle { get; private set; }


    [Inject] public ISectioningSettings Settings { get; private set; }

    private void Awake()
    {
        Toggle.onValueChanged.AddListener(OnToggleValueChanged);

        Settings.PlaneToolEnabled.OnValueChangedTo += SetToggleState;
        // Syncs the initial state silently, so startup does not write the setting back.
        Toggle.SetIsOnWithoutNotify(Settings.PlaneToolEnabled.Value);
    }

    private void OnDestroy()
    {
        Toggle.onValueChanged.RemoveListener(OnToggleValueChanged);

        Settings.PlaneToolEnabled.OnValueChangedTo -= SetToggleState;
    }

    private void OnToggleValueChanged(bool isOn)
    {
        Settings.PlaneToolEnabled.SetValue(isOn);
    }

    private void SetToggleState(bool isOn)
    {
        Toggle.SetIsOnWithoutNotify(isOn);
    }
}
