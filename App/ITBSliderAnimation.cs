/*
 * Slider for an animation value with units. Initialise sets the name and units. SetItem gives a
 * continuous min-to-max range and SetItemStepped a stepped one, each with a change callback. The
 * value can be set raw or normalized, or from text. It can also be marked fuzzy, or the fields
 * reapplied.
 */
using System;
using Deets;
using TELSANIA.Resources;

public interface ITBSliderAnimation
{
    float MaxValue { get; }
    string Name { get; set; }
    bool IsStepped { get; }

    void Initialise(string name, AnimationUnitType units);
    void SetItem(float minVal, float maxVal, float value, Action<float> onSliderChanged);
    void SetItemStepped(ResourceData.ResourceAnimationSteps steps, float value, Action<float> onSliderChanged);
    void SetSliderValue(float value, bool isNormalized);
    void SetSliderValue(string valueStr);
    void SetValueIsFuzzy();
    void ReApplyFields();
}
