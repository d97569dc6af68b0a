using System;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleIconSwapper : MonoBehaviour
{
    private Toggle _toggle;
    public Toggle Toggle
    {
        get
        {
            if (_toggle == null)
            {
                _toggle = GetComponent<Toggle>();
            }
            return _toggle;
        }
        private set
        {
            _toggle = value;
        }
    }

    /// <summary>
    /// Icon to be displayed when the toggle is toggled on.
    /// </summary>
    [field: Header("Icons")]
    [field: SerializeField]
    public GameObject OnIcon { get; private set; }
    
    /// <summary>
    /// Icon to be displayed when the toggle is toggled off.
    /// </summary>
    [field: SerializeField]
    public GameObject OffIcon { get; private set; }

    /// <summary>
    /// Starts with an empty handler so OnValue can be invoked without a null check.
    /// </summary>
    public event Action<bool> OnValue = toggle => { };

    private void Awake()
    {
        // Shows the icon for the initial state, since onValueChanged does not fire for it.
        SwapIcons(Toggle.isOn);
        
        Toggle.onValueChanged.AddListener(OnValueChanged);
    }

    /// <summary>
    /// Sets isOn without invoking callbacks and shows the matching icon.
    /// </summary>
    public void SetIsOnWithoutNotify(bool isOn)
    {
        Toggle.SetIsOnWithoutNotify(isOn);
        // The listener is not notified here, so OnValue is not raised either; only the icons
        // change.
        SwapIcons(isOn);
    }
    
    private void OnValueChanged(bool isOn)
    {
        SwapIcons(isOn);
        OnValue(isOn);
    }

    private void SwapIcons(bool isOn)
    {
        // Both icons must be assigned, or this throws.
        OnIcon.SetActive(isOn);
        OffIcon.SetActive(!isOn);
    }
}
