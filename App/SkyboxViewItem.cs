/*
 * Sets up one list entry. Initialize fills the label and image and hooks the callback to the
 * toggle's value-changed event through AddListenerOnTrue. ToggleOn switches the toggle on from
 * code.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SkyboxViewItem : MonoBehaviour, ISkyboxViewItem
{
    [field: Header("Toggle")]
    [field: SerializeField] public Toggle Toggle { get; private set; }

    [field: Header("Visuals")]
    [field: SerializeField] public Image MainImage { get; private set; }

    [field: Header("Text")]
    [field: SerializeField] public TMP_Text Label { get; private set; }

    public void Initialize(string name, Sprite spriteImage, Action onToggledOn)
    {
        Label.text = name;
        MainImage.sprite = spriteImage;

        Toggle.onValueChanged.AddListenerOnTrue(onToggledOn);
    }

    public void ToggleOn()
    {
        // Setting isOn raises onValueChanged when the value changes, so this also runs the
        // callback if the item was off.
        Toggle.isOn = true;
    }
}
