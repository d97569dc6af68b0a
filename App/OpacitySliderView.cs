/*
 * A popup holding a labelled slider: Show sets the label and the starting value, then routes later
 * slider changes to the caller's callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class OpacitySliderView : MonoBehaviour, IOpacitySliderView
{
    [field: SerializeField]
    public PopupContent PopupContent { get; private set; }

    [field: Header("UI")]
    [field: SerializeField]
    public TMP_Text Label { get; private set; }

    [field: SerializeField]
    public Slider Slider { get; private set; }

    GameObject IPopup.gameObject => gameObject;

    public void Show(string label, float startingValue, Action<float> onValueChanged)
    {
        Label.text = label;

        // Setting the value without notifying means the callback only sees changes that come after
        // Show.
        Slider.SetValueWithoutNotify(startingValue);
        Slider.onValueChanged.SetListener(value => onValueChanged(value));
    }
}
