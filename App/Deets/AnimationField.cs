/*
 * Displays an animation time as a slider plus a text box. The data keeps the time as a normalized
 * value, and the view maps it either onto a continuous Min..Max range or onto a set of named steps
 * indexed from zero. Assigning new data runs OnValueChangedFrom, which detaches the old listeners,
 * and then OnValueChangedTo, which picks the unit icon and calls SetItem or SetItemStepped. Those
 * two methods wire two-way syncing between the slider, CurrentValueInput and the data's Slider
 * value. A negative stored value means "mixed": the handle is hidden and the text is cleared.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TELSANIA.Resources;

namespace Deets
{
    public class AnimationFieldData : IDeetsInteractableData
    {
        /// <summary>
        /// The time of the animation.
        /// </summary>
        public EventfulValue<float> Slider = new EventfulValue<float>();

        /// <summary>
        /// When null, the view falls back to a Percentage unit over a 0..1 range.
        /// </summary>
        public ResourceData.ResourceAnimationInfo Info;

        public AnimationFieldData(ResourceData.ResourceAnimationInfo info, float value)
        {
            Info = info;
            // Replaces the instance from the field initializer, so listeners must be registered
            // after construction; a negative value puts the view into the mixed state.
            Slider = new EventfulValue<float>(value);
        }
    }

    public class AnimationFieldView : FieldView<AnimationFieldData>
    {
        [field: SerializeField, Header("Text Elements")] public TMP_InputField MinValueText { get; private set; }
        [field: SerializeField] public TMP_InputField MaxValueText { get; private set; }

        [field: SerializeField, Header("Slider")] public Slider Slider { get; private set; }
        [field: SerializeField, Header("Content Root")] public RectTransform StepBarContentRoot { get; private set; }

        [field: SerializeField, Header("Input")] public TMP_InputField CurrentValueInput { get; private set; }

        [field: SerializeField, Header("Unit Images")] public GameObject DegreesImage { get; private set; }
        [field: SerializeField] public GameObject MetersImage { get; private set; }
        [field: SerializeField] public GameObject PercentageImage { get; private set; }
        [field: SerializeField] public GameObject TonnesImage { get; private set; }

        [field: SerializeField, Header("Template")] public RectTransform StepBarTemplate { get; private set; }        

        /// <summary>
        /// Tick marks created by SetItemStepped; each stepped rebuild destroys and clears the
        /// previous ones.
        /// </summary>
        private readonly List<RectTransform> stepBars = new List<RectTransform>();

        public override bool FieldIsInteractable
        {
            // Reads the flag back from the base after setting it and pushes that result to both
            // the slider and the text input, so the two always agree.
            set
            {
                base.FieldIsInteractable = value;
                Slider.SetInteractable(base.FieldIsInteractable);
                CurrentValueInput.SetInteractable(base.FieldIsInteractable);
            }
        }

        /// <summary>
        /// Proxies the slider's range; every conversion between the normalized stored time and the
        /// slider position goes through MinValue and MaxValue.
        /// </summary>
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

        /// <summary>
        /// Clears every runtime listener on the slider and the input so the next SetItem or
        /// SetItemStepped does not stack handlers on top of the old ones.
        /// </summary>
        protected override void OnValueChangedFrom(AnimationFieldData from)
        {
            if (from == null)
                return;

            Value.Slider.OnValueChangedTo -= SetSliderValue;
            Slider.onValueChanged.RemoveAllListeners();
            CurrentValueInput.onEndEdit.RemoveAllListeners();
        }

        protected override void OnValueChangedTo(AnimationFieldData to)
        {
            if (to == null)
                return;

            if (to.Info == null)
            {
                SetUnitType(AnimationUnitType.Percentage);
                SetItem(0, 1);
                return;
            }

            // Stepped infos put the slider on whole-number step indices; all others use the
            // continuous Min..Max range.
            if (to.Info.HasSteps)
            {
                SetUnitType(to.Info.Unit.GetUnitType());
                SetItemStepped(to.Info.Steps);
            }
            else
            {
                SetUnitType(to.Info.Unit.GetUnitType());
                SetItem(to.Info.Min, to.Info.Max);
            }
        }
        
        /// <summary>
        /// Exactly one icon is active for the four listed units; any other unit hides all of them.
        /// </summary>
        public void SetUnitType(AnimationUnitType unitType)
        {
            DegreesImage.SetActive(unitType == AnimationUnitType.Degrees);
            MetersImage.SetActive(unitType == AnimationUnitType.Meters);
            PercentageImage.SetActive(unitType == AnimationUnitType.Percentage);
            TonnesImage.SetActive(unitType == AnimationUnitType.Tonnes);
        }

        /// <summary>
        /// Continuous mode, for example Min 0 and Max 90: a stored 0.5 puts the slider at 45, and
        /// dragging it to 60 shows "60.00" and stores InverseLerp = 0.667.
        /// </summary>
        public void SetItem(float minValue, float maxValue)
        {
            MinValueText.text = minValue.ToString();
            MaxValueText.text = maxValue.ToString();
            Slider.wholeNumbers = false;
            MinValue = minValue;
            MaxValue = maxValue;
            
            // Uses SetSliderValue(float) to carry stored values onto the slider, both now and on
            // later data changes.
            Value.Slider.InvokeAndRegisterOnValueChangedTo(SetSliderValue);                                                                                     

            
            CurrentValueInput.contentType = TMP_InputField.ContentType.DecimalNumber;
            // A negative (mixed) value leaves the text as SetValueIsFuzzy cleared it.
            if (Value.Slider.Value >= 0)
                CurrentValueInput.text = Slider.value.ToString("f2");

            Slider.onValueChanged.AddListener(value =>
            {
                // Any slider move shows the handle again after the mixed state hid it.
                Slider.handleRect.gameObject.SetActive(true);
                CurrentValueInput.text = value.ToString("f2");
                value = Mathf.InverseLerp(MinValue, MaxValue, value);
                Value.Slider.Value = value;
            });

            // Typed numbers are in display units rather than normalized units, so they are clamped
            // into Min..Max; text that does not parse is ignored.
            CurrentValueInput.onEndEdit.AddListener(text =>
            {
                if (float.TryParse(text, out var value))
                    SetSliderValue(value, isNormalized: false);
            });
        }

        /// <summary>
        /// The slider runs over indices 0..Count-1. For 5 steps the max is 4; slider position 2
        /// gives percent 0.5, IndexOf picks the step, its name is shown, and GetNormalizedTime of
        /// that index is stored.
        /// </summary>
        public void SetItemStepped(ResourceData.ResourceAnimationSteps steps)
        {
            MinValueText.text = steps.GetName(0);
            MaxValueText.text = steps.GetName(steps.Count - 1);
            MinValue = 0;
            MaxValue = steps.Count - 1;

            // Whole numbers keep the slider on exact step indices.
            Slider.wholeNumbers = true;

            Value.Slider.InvokeAndRegisterOnValueChangedTo(SetSliderValue);                                                                                     

            CurrentValueInput.contentType = TMP_InputField.ContentType.Standard;
            if (Value.Slider.Value >= 0)
                CurrentValueInput.text = steps.GetName(Slider.normalizedValue);

            Slider.onValueChanged.AddListener(sliderValue =>
            {
                Slider.handleRect.gameObject.SetActive(true);

                var percent = Mathf.InverseLerp(MinValue, MaxValue, sliderValue);
                int index = steps.IndexOf(percent);
                CurrentValueInput.text = steps.GetName(index);

                Value.Slider.Value = steps.GetNormalizedTime(index);
            });

            // When the typed text and the first and last step names all parse as numbers, the text
            // is placed between those bounds and matched by fraction. For steps "0", "50", "100",
            // typing "50" gives 0.5. Otherwise the text is matched by step name, and a result
            // below zero is ignored.
            CurrentValueInput.onEndEdit.AddListener(text =>
            {
                int index = -1;
                if (float.TryParse(text, out var stepActual) && float.TryParse(steps[0], out var stepMin) && float.TryParse(steps[steps.Count - 1], out var stepMax))
                    index = steps.IndexOf(Mathf.InverseLerp(stepMin, stepMax, stepActual));
                else
                    index = steps.IndexOf(text);

                if (index >= 0)
                    SetSliderValue(index, false);
            });

            // Removes the tick marks from any earlier stepped setup before new ones are built.
            foreach (var oldBar in stepBars)
                if (oldBar != null)
                    Destroy(oldBar.gameObject);
            stepBars.Clear();

            for (int i = 0; i < steps.Count; i++)
            {
                var stepBar = Instantiate(StepBarTemplate, StepBarContentRoot);
                stepBars.Add(stepBar);
                // Spreads the ticks evenly across the bar; for 3 steps t is 0, 0.5 and 1.
                float t = i / ((float)(steps.Count - 1));
                stepBar.anchorMin = new Vector2(t, 0);
                stepBar.anchorMax = new Vector2(t, 1);
            }
        }

        /// <summary>
        /// Turns a stored normalized value into a slider position; with Min 10 and Max 20, a value
        /// of 0.3 gives 13. Negative values switch to the mixed display.
        /// </summary>
        private void SetSliderValue(float value)
        {
            if (value >= 0)
            {
                value = Mathf.Lerp(MinValue, MaxValue, value);
                Slider.value = value;
            }
            else
                SetValueIsFuzzy();
        }

        /// <summary>
        /// Unlike the private overload, this always notifies, so the data is written back even when
        /// the slider already sits at that position.
        /// </summary>
        public void SetSliderValue(float value, bool isNormalized)
        {
            value = isNormalized ? Mathf.Lerp(MinValue, MaxValue, value) : Mathf.Clamp(value, MinValue, MaxValue);
            Slider.SetValueForceNotify(value);
        }

        /// <summary>
        /// Moves the slider to Min without notifying, so the stored negative value is not
        /// overwritten.
        /// </summary>
        public void SetValueIsFuzzy()
        {
            Slider.SetValueWithoutNotify(MinValue);
            Slider.handleRect.gameObject.SetActive(false);
            CurrentValueInput.text = null;
        }

        /// <summary>
        /// Requires the slider's fillRect to carry an Image.
        /// </summary>
        public void SetColour(Color color) => Slider.fillRect.GetComponent<Image>().color = color;

        /// <summary>
        /// Re-runs the current mode's slider listener, so the text and stored value are rewritten
        /// from the slider position.
        /// </summary>
        public void ReApplyFields()
        {
            Slider.onValueChanged.Invoke(Slider.value);
        }
    }

}
