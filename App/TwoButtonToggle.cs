/*
 * Two-state switch that shows exactly one of two buttons: Button1 is visible while IsButton2 is
 * false, and clicking it switches to Button2; the reverse also holds. Each click raises
 * OnStateChange with the new state.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TwoButtonToggle : MonoBehaviour
{
    public event Action<bool> OnStateChange = delegate { };

    [field: SerializeField]
    public Button Button1 { get; private set; }

    [field: SerializeField]
    public Button Button2 { get; private set; }

    [field: SerializeField]
    public bool IsButton2 { get; private set; }

    private void Awake()
    {
        Button1.onClick.AddListener(() => { SetIsButton2(true, true); });
        Button2.onClick.AddListener(() => { SetIsButton2(false, true); });
        UpdateButtons();
    }

    public void SetIsButton2(bool isButton2, bool notify)
    {
        IsButton2 = isButton2;
        UpdateButtons();
        // Passing notify as false changes the state without raising the event.
        if (notify) OnStateChange(IsButton2);
    }

    private void UpdateButtons()
    {
        if(Button1) Button1.gameObject.SetActive(!IsButton2);
        if (Button2) Button2.gameObject.SetActive(IsButton2);
    }
}
