/*
 * Shows OnIcon while the toggle is on and OffIcon while it is off. Awake applies the current state
 * once, because the listener only reacts to later changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class TwoIconToggle : MonoBehaviour
{
    [field: SerializeField]
    public Toggle Toggle { get; set; }

    [field: SerializeField]
    public GameObject OnIcon { get; set; }

    [field: SerializeField]
    public GameObject OffIcon { get; set; }

    protected virtual void Awake()
    {
        Toggle.onValueChanged.AddListener(OnValueChanged);
        OnValueChanged(Toggle.isOn);
    }

    void OnValueChanged(bool isOn)
    {
        OnIcon.SetActive(isOn);
        OffIcon.SetActive(!isOn);
    }
}
