using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One on/off value shown as two grouped toggles, one for each state.
/// </summary>
public class TBToggleBinary : Toggle
{
    [SerializeField] private TBToggle _onToggle;
    [SerializeField] private TBToggle _offToggle;
    [SerializeField] private ToggleGroup _toggleGroup;
    public void SetInteractable(bool interactable)
    {
        ThemeExtensions.SetInteractable(this, interactable);
        _onToggle.SetInteractable(interactable);
        _offToggle.SetInteractable(interactable);
    }

    protected override void Awake()
    {
        base.Awake();

        // Any change to this toggle's value is mirrored into the pair.
        onValueChanged.AddListener(SetIsOnWithoutNotify);
        
        _onToggle.onValueChanged.AddListener(OnToggleChanged);
        _offToggle.onValueChanged.AddListener(OffToggleChanged);

        // Syncs the pair with the serialized value.
        SetIsOnWithoutNotify(isOn);
    }

    private void OnToggleChanged(bool isOn)
    {
        // Only the child turning on matters. The group switching it off is ignored.
        if (isOn)
        {
            // Even though the onToggle is part of a ToggleGroup, setting the toggles to be ON/OFF alternately
            // will result in one of the binary toggles being always ON when you want to say OFF.
            // The group has to be set for UI purposes, but the binary is always ON or OFF.
            // This results in potentially two ON toggles inside the group at some stage.
            // Setting each ONSELF onToggle when clicked will solve this.
            base.isOn = true;
            // Runs the SetIsOnWithoutNotify listener, which syncs the pair.
            onValueChanged.Invoke(true);
        }
    }
    private void OffToggleChanged(bool isOn)
    {
        if (isOn)
        {
            // Even though the onToggle is part of a ToggleGroup, setting the toggles to be ON/OFF alternately
            // will result in one of the binary toggles being always ON when you want to say OFF.
            // The group has to be set for UI purposes, but the binary is always ON or OFF.
            // This results in potentially two ON toggles inside the group at some stage.
            // Setting each ONSELF onToggle when clicked will solve this.
            base.isOn = false;
            onValueChanged.Invoke(false);
        }
    }
    
    public void SetIsOnWithoutNotify(bool isOn)
    {
        if (_toggleGroup != null)
        {
            // The group briefly allows all-off so both children can be set without the group
            // forcing one on.
            _toggleGroup.allowSwitchOff = true;
        }

        base.SetIsOnWithoutNotify(isOn);
        _onToggle.SetIsOnWithoutNotify(isOn);
        _offToggle.SetIsOnWithoutNotify(!isOn);
        
        // Turn off the AllowSwitchOff state
        if (_toggleGroup != null)
        {
            _toggleGroup.allowSwitchOff = false;
        }
    }

    /// <summary>
    /// Mixed shows neither child as on. isOn itself is unchanged, so clearing the mixed state
    /// restores it.
    /// </summary>
    public void SetMixedValue(bool isMixed)
    {
        if (isMixed)
        {
            // The group allows all-off while mixed, so neither child is forced back on.
            if (_toggleGroup != null)
            {
                _toggleGroup.allowSwitchOff = true;
            }
            _onToggle.SetIsOnWithoutNotify(false);
            _offToggle.SetIsOnWithoutNotify(false);
        }
        else
        {
            SetIsOnWithoutNotify(isOn);
        }
    }

    public void SetLabels(string onLabel, string offLabel)
    {
        _onToggle.SetLabel(onLabel);
        _offToggle.SetLabel(offLabel);
    }
}
