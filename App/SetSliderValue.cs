/*
 * Sets the slider from a string. A parsed number is clamped to the slider's range, so "150" on a
 * 0–100 slider gives 100. Text that does not parse leaves the value unchanged and re-raises
 * onValueChanged with the current value.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Slider))]
public class SetSliderValue : SetUIValue<Slider>
{
    public void SetValue(string valueString)
    {
        if (float.TryParse(valueString, out var loadedValue))
        {
            loadedValue = Mathf.Clamp(loadedValue, UiElement.minValue, UiElement.maxValue);
            UiElement.value = loadedValue;
        }
        else
        {
            UiElement.onValueChanged.Invoke(UiElement.value);
        }
    }
}
