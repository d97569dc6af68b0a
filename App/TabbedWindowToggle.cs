/*
 * Shows WindowToTab while this object's toggle is on and hides it when off, starting from the
 * first change after Awake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class TabbedWindowToggle : MonoBehaviour
{
    [field: SerializeField]
    public GameObject WindowToTab { get; private set; }

    private void Awake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener(ToggleView);
    }

    private void ToggleView(bool isOn)
    {
        WindowToTab.SetActive(isOn);
    }
}
