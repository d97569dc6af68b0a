/*
 * Drives a labelled slider with a linked text field in one of two modes: a continuous range set by
 * SetItem, or a list of named steps set by SetItemStepped, which also lays out one marker per step
 * and changes the layout offsets. Callers pass a normalized 0–1 value, which is mapped onto the
 * slider range. The slider callback reports a 0–1 position back, snapped to a step in stepped
 * mode. A negative incoming value marks the value fuzzy: the slider sits at its minimum with the
 * handle hidden until the next change. Each setup call removes earlier listeners and markers
 * before adding new ones.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static TELSANIA.Resources.ResourceData;

public class TBSliderAnimation : Selectable, ITBSliderAnimation
{
    [field: Header("Text Elements")]
    [field: SerializeField] public TMP_Text AnimationSliderLabel { get; private set; }
    [field: SerializeField] public TMP_Text MinValueText { get; private set; }
    [field: SerializeField] public TMP_Text MaxValueText { get; private set; }

    [field: Header("Slider")]
    [field: SerializeField] public Slider Slider { get; private set; } 
    
    [field: Header("Content Root")]
    [field: SerializeField] public RectTransform StepBarContentRoot { get; private set; }
    
    [field: Header("Input")]
    [field: SerializeField] public TMP_InputField CurrentValueInput { get; private set; }
    
    [field: Header("Unit Images")]
    [field: SerializeField] public GameObject DegreesImage { get; private set; }
    [field: SerializeField] public GameObject MetersImage { get; private set; }
    [field: SerializeField] public GameObject PercentageImage { get; private set; }
    [field: SerializeField] public GameObject TonnesImage { get; private set; }
    
    [field: Header("Template")]
    [field: SerializeField] public RectTransform StepBarTemplate { get; private set; }

    [field: Header("Stepped Slider Layout Elements")] 
    [field: SerializeField] public RectTransform FillArea { get; private set; }
    [field: SerializeField] public RectTransform Fill { get; private set; }
    [field: SerializeField] public RectTransform Handle { get; private set; }
    [field: SerializeField] public RectTransform SliderArea { get; private set; }

    private ResourceAnimationSteps _steps;
    private readonly List<RectTransform> _stepMarkers = new List<RectTransform>();
    public bool IsStepped => _steps != null;
    
    #region Backing fields
    public float MinValue
    {
        get => Slider.minValue;
        private set => Slider.minValue = value;
    }
    
    public float MaxValue
    {
        get => Slider.maxValue;
        private set => Slider.maxValue = value;
    }

    public string Name
    {
        get => AnimationSliderLabel.text;
        set => AnimationSliderLabel.text = value;
    }
    #endregion
    
    /// <summary>
    /// One unit image is shown when units matches one of the four handled values; any other value
    /// hides all four.
    /// </summary>
    public void Initialise(string name, AnimationUnitType units)
    {
        Name = name;
        
        DegreesImage.SetActive(units == AnimationUnitType.Degrees);
        MetersImage.SetActive(units == AnimationUnitType.Meters);
        PercentageImage.SetActive(units == AnimationUnitType.Percentage);
        TonnesImage.SetActive(units == AnimationUnitType.Tonnes);
    }

    public void SetItem(float minValue, float maxValue, float value, Action<float> onSliderChanged)
    {
        // Clears stepped state so IsStepped is false and fractional values are allowed again.
        _steps = null;
        Slider.wholeNumbers = false;
        Slider.onValueChanged.RemoveAllListeners();
        CurrentValueInput.onEndEdit.RemoveAllListeners();
        ClearStepMarkers();
        
        MinValueText.text = minValue.ToString();
        MaxValueText.text = maxValue.ToString();
        MinValue = minValue;
        MaxValue = maxValue;
        // With min 10 and max 20, a value of 0.25 places the slider at 12.5 and the field shows
        // "12.50".
        SetSliderValueWithoutNotify(value);
        
        CurrentValueInput.contentType = TMP_InputField.ContentType.DecimalNumber;
        CurrentValueInput.text = Slider.value.ToString("f2");

        Slider.onValueChanged.AddListener(a =>
        {
            Slider.handleRect.gameObject.SetActive(true);
            CurrentValueInput.text = a.ToString("f2");

            // Reports the position as 0–1, e.g. 15 on a 10–20 slider gives 0.5; equal min and max
            // yield 0.
            a = Mathf.InverseLerp(MinValue, MaxValue, a);
            onSliderChanged(a);
        });

        CurrentValueInput.onEndEdit.AddListener(text =>
        {
            // Unparseable text is ignored; a number is clamped to the range and applied with
            // notification.
            SetSliderValue(text);
        });
        
        SetSliderNormalLayout();
    }

    /// <summary>
    /// The slider runs over step indices with whole numbers only, so with 5 steps MaxValue is 4 and
    /// each notch is one step.
    /// </summary>
    public void SetItemStepped(ResourceAnimationSteps steps, float value, Action<float> onSliderChanged)
    {
        _steps = steps;
        Slider.onValueChanged.RemoveAllListeners();
        CurrentValueInput.onEndEdit.RemoveAllListeners();
        ClearStepMarkers();
        
        MinValueText.text = _steps.GetName(0);
        MaxValueText.text = _steps.GetName(_steps.Count - 1);
        MinValue = 0;
        MaxValue = _steps.Count - 1;
        Slider.wholeNumbers = true;
        SetSliderValueWithoutNotify(value);
        
        CurrentValueInput.contentType = TMP_InputField.ContentType.Standard;
        CurrentValueInput.text = _steps.GetName(Slider.normalizedValue);

        Slider.onValueChanged.AddListener(a =>
        {
            Slider.handleRect.gameObject.SetActive(true);
            // The index becomes a 0–1 fraction (index 2 of 5 steps gives 0.5), is snapped to a
            // step, and the callback receives that step's normalized time rather than the raw
            // fraction.
            a = Mathf.InverseLerp(MinValue, MaxValue, a);
            int steppedIndex = _steps.IndexOf(a);
            CurrentValueInput.text = _steps.GetName(steppedIndex);
            onSliderChanged(_steps.GetNormalizedTime(steppedIndex));
        });

        CurrentValueInput.onEndEdit.AddListener(text =>
        {
            // Check if input is a number.
            int stepIndex = -1;
            // With steps named 0 to 100, typing 25 looks up 0.25; text that is not a number, or
            // steps whose end names are not numbers, fall back to matching by name.
            if (float.TryParse(text, out float newNumber)
                && float.TryParse(_steps[0], out float startNumber)
                && float.TryParse(_steps[^1], out float endNumber))
            {
                stepIndex = _steps.IndexOf(Mathf.InverseLerp(startNumber, endNumber, newNumber));
            }
            else
            {
                stepIndex = _steps.IndexOf(text);
            }

            if (stepIndex >= 0)
            {
                // Unmatched text leaves the slider alone; a match is applied as a raw index,
                // clamped, with notification.
                SetSliderValue(stepIndex, false);
            }
        });
        
        // Add the markers
        for (int i = 0; i < _steps.Count; i++)
        {
            // Markers are tracked so the next setup call can destroy them.
            RectTransform marker = Instantiate(StepBarTemplate, StepBarContentRoot);
            _stepMarkers.Add(marker);
            // Anchors each marker at its step's fraction of the width, e.g. 5 steps give 0, 0.25,
            // 0.5, 0.75 and 1.
            float normalized = (float) i / (_steps.Count - 1);
            marker.anchorMin = new Vector2(normalized, 0);
            marker.anchorMax = new Vector2(normalized, 1);
        }
        
        SetSliderSteppedLayout();
    }

    private void ClearStepMarkers()
    {
        foreach (RectTransform marker in _stepMarkers)
        {
            if (marker != null)
            {
                Destroy(marker.gameObject);
            }
        }
        _stepMarkers.Clear();
    }

    private void SetSliderValueWithoutNotify(float value)
    {
        // Values of 0 and up are normalized and mapped into the range without raising
        // onValueChanged.
        if (value >= 0f)
        {
            value = Mathf.Lerp(MinValue, MaxValue, value);
            Slider.SetValueWithoutNotify(value);
        }
        else
        {
            SetValueIsFuzzy();
        }
    }

    public void SetSliderValue(string text)
    {
        if (IsStepped)
        {
            // Stepped text must match a step name; that step's normalized time is then mapped
            // across the index range.
            int stepIndex = _steps.IndexOf(text);
            if (stepIndex >= 0)
            {
                SetSliderValue(_steps.GetNormalizedTime(stepIndex), true);
            }
        }
        else
        {
            if(float.TryParse(text, out float newNumber))
            {
                SetSliderValue(newNumber, false);
            }
        }
    }

    public void SetSliderValue(float value, bool isNormalized)
    {
        if (isNormalized)
        {
            // Normalized input maps across the range (0.5 on 0–4 gives 2); raw input is clamped (7
            // on 0–4 gives 4).
            value = Mathf.Lerp(MinValue, MaxValue, value);
        }
        else
        {
            value = Mathf.Clamp(value, MinValue, MaxValue);
        }
        
        Slider.SetValueForceNotify(value);
    }

    public void SetValueIsFuzzy()
    {
        Slider.SetValueWithoutNotify(MinValue);
        // Marks the value undetermined without notifying listeners: slider at minimum, handle
        // hidden, text cleared.
        Slider.handleRect.gameObject.SetActive(false);
        CurrentValueInput.text = null;
    }

    public void ReApplyFields()
    {
        // Replays the current value so the setup's callback fires again with the current position.
        Slider.onValueChanged.Invoke(Slider.value);
    }

    #region Layout
    private void SetSliderSteppedLayout()
    {
        //Sets the start position of the handle fill area and hitbox of the stepped slider, to the left edge of the layout
        Handle.offsetMin = new Vector2(0f, Handle.offsetMin.y);
        SliderArea.offsetMin = new Vector2(0f, SliderArea.offsetMin.y);
        FillArea.offsetMin = new Vector2(0f, FillArea.offsetMin.y);
        Fill.offsetMin = new Vector2(0f, Fill.offsetMin.y);
    }
    private void SetSliderNormalLayout()
    {
        //Sets back to the default position of the handle fill area and hitbox of the slider, offset off of the left edge of the layout
        Handle.offsetMin = new Vector2(-13f, Handle.offsetMin.y);
        SliderArea.offsetMin = new Vector2(26f, SliderArea.offsetMin.y);
        FillArea.offsetMin = new Vector2(26f, FillArea.offsetMin.y);
        Fill.offsetMin = new Vector2(-26f, Fill.offsetMin.y);
    }
    #endregion
}
