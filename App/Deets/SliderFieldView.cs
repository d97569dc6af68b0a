/*
 * Keeps a UI slider, an optional text input and slider data in step. SliderData holds min, max,
 * the value, the wrap mode and whole-number rounding as eventful values, and the view binds each
 * one to a setter on the slider. The value is a MixedValue, which may hold no single value; it is
 * then carried as NaN. Slider drags, typing and finished edits all go through one private
 * SetValue. That method clamps or wraps the value, writes it back to the data, moves the slider,
 * rewrites the text and raises the field's change event. The _ignoreEvents counter drops the
 * callbacks that these writes trigger, so a change does not feed back into itself.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public partial class SliderData : IDeetsInteractableData
    {
        /// <summary>
        /// When true, values are shown as hours and minutes text, for example 135 shown as "02:15".
        /// </summary>
        public bool MinutesInput = false;
        public EventfulValue<float> Min { get; }
        public EventfulValue<float> Max { get; }
        public EventfulValue<MixedValue<float>> Value { get; }

        public EventfulValue<SliderWrapMode> Wrap { get; }

        public EventfulValue<bool> WholeNumbers { get; }
        public EventfulValue<bool> DataIsInteractable { get; } = new EventfulValue<bool>(true);

        public float NormalizedValue
        {
            // Gives NaN when there is no single value and 0 when Min and Max are nearly equal.
            // Otherwise the result is unclamped: with Min 10 and Max 20, a value of 25 gives 1.5.
            get => Value.Value.TryGetValue(out var value)
                ? (Mathf.Approximately(Min, Max) ? 0f : InverseLerpUnClamped(Min, Max, value))
                : float.NaN;
            // Unclamped in the other direction as well: 0.5 with a range of 10 to 20 stores 15.
            set => Value.Value = (MixedValue<float>)Mathf.LerpUnclamped(Min, Max, value);
        }

        public static float InverseLerpUnClamped(float a, float b, float value)
        {
            // The equality check avoids dividing by zero when the range is empty.
            return a == b ? 0f : (value - a) / (b - a);
        }

        public SliderData(float min, float max, EventfulValue<MixedValue<float>> value, SliderWrapMode wrap = SliderWrapMode.Clamped, bool wholeNumbers = false)
            : this(new EventfulValue<float>(min), new EventfulValue<float>(max), value, new EventfulValue<SliderWrapMode>(wrap), new EventfulValue<bool>(wholeNumbers)) { }

        public SliderData(float min, float max, float value, SliderWrapMode wrap = SliderWrapMode.Clamped, bool wholeNumbers = false)
            : this(new EventfulValue<float>(min), new EventfulValue<float>(max), new EventfulValue<MixedValue<float>>((MixedValue<float>)value), new EventfulValue<SliderWrapMode>(wrap), new EventfulValue<bool>(wholeNumbers)) { }

        /// <summary>
        /// Defaults to a 0 to 1 range with whole numbers on, so only 0 and 1 can be reached.
        /// </summary>
        public SliderData(float value = 0f, SliderWrapMode wrap = SliderWrapMode.Clamped, bool wholeNumbers = true)
              : this(0f, 1f, value, wrap, wholeNumbers) { }


        public override string ToString()
        {
            return $"{nameof(SliderData)}({Min} -> {Value} -> {Max} ({Wrap}))";
        }

        void EnforceRange(ref MixedValue<float> mixed)
        {
            // Only Clamped mode limits the value, and a value with no single value is left as it
            // is.
            if (Wrap.Value == SliderWrapMode.Clamped && mixed.TryGetValue(out var value))
            {
                mixed = Mathf.Clamp(value, Min, Max);
            }
        }
    }

    public class SliderFieldView : FieldView<SliderData>, ISliderFieldView
    {
        /// <summary>
        /// Shows up to two decimals and drops trailing zeros: 2 shows as "2" and 1.236 as "1.24".
        /// </summary>
        public const string DisplayFormat = "0.##";

        [field: SerializeField] public Slider Slider { get; private set; }
        [field: SerializeField] public TMP_InputField InputField { get; private set; }

        [field: SerializeField] public SliderWrapMode WrapMode { get; private set; }

        public string Text
        {
            get => InputField ? InputField.text : null;
            set
            {
                if (InputField)
                {
                    InputField.text = value;
                }
            }
        }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                Slider.SetInteractable(FieldIsInteractable);
                if (InputField)
                {
                    InputField.SetInteractable(FieldIsInteractable);
                }
            }
        }

        /// <summary>
        /// A nesting counter rather than a bool, so nested writes keep events ignored until the
        /// outermost one ends.
        /// </summary>
        int _ignoreEvents = 0;

        /// <summary>
        /// Builds the default data from the slider's own inspector settings, with a 0 to 1 range
        /// when no slider is set.
        /// </summary>
        protected override SliderData DefaultValue => Slider
            ? new SliderData(Slider.minValue, Slider.maxValue, Slider.value, WrapMode, Slider.wholeNumbers)
            : new SliderData(0f, 1f, 0f, WrapMode);

        protected virtual void OnValidate()
        {
            if (Slider == null)
            {
                // Fills missing references from the children whenever the component is validated
                // in the editor.
                Slider = GetComponentInChildren<Slider>();
            }
            if (InputField == null)
            {
                InputField = GetComponentInChildren<TMP_InputField>();
            }
        }

        protected override void Awake()
        {
            base.Awake();
            Slider.onValueChanged.AddListener(OnSliderChanged);
            if (InputField != null)
            {
                // The text input is optional, so its listeners are added only when it is present.
                InputField.onValueChanged.AddListener(OnTextChanged);
                InputField.onEndEdit.AddListener(OnTextEndEdit);
            }
        }

        public void SetValue(MixedValue<float> mixed)
        {
            SetValue(mixed, true);
        }

        public void SetValue(float value)
        {
            SetValue(value, true);
        }

        void SetValue(MixedValue<float> mixed, bool setText)
        {
            // Returns while a write is already in progress, for example when the Value.Value
            // assignment below calls back in through the binding.
            if (_ignoreEvents != 0) return;
            // A value with no single value becomes NaN. NaN fails both range comparisons, so it
            // skips the wrap step.
            var val = mixed.ValueOrNaN();
            var sliderVal = val;
            // Clamped changes both the stored value and the slider position: with a range of 0 to
            // 10, 12 becomes 10. Looping wraps only the slider position and stores 12 as it is.
            if (val < Slider.minValue || val > Slider.maxValue)
            {
                switch (WrapMode)
                {
                    case SliderWrapMode.Clamped:
                        sliderVal = val = Mathf.Clamp(val, Slider.minValue, Slider.maxValue);
                        break;
                    case SliderWrapMode.Looping:
                        sliderVal = WrapInclusive(sliderVal, Slider.minValue, Slider.maxValue);
                        break;
                }
            }

            _ignoreEvents++;
            try
            {
                // Written under the counter, so the data's own callback into SetValue returns at
                // once.
                Value.Value.Value = val;

                var hasValue = !float.IsNaN(sliderVal);
                // With no single value, the handle sits at the minimum, and the fill and handle
                // are hidden.
                if (!hasValue) sliderVal = Slider.minValue;
                Slider.value = sliderVal;
                Slider.fillRect.gameObject.SetActive(hasValue);
                Slider.handleRect.gameObject.SetActive(hasValue);

                // False when the change came from typing, so the text being edited is not
                // reformatted under the cursor.
                if (setText)
                {
                    // Minutes mode casts to int, so fractions of a minute are dropped before
                    // formatting.
                    Text = float.IsNaN(val) ? "~" : Value.MinutesInput ? FormatMinutesToHHMM((int)val) : val.ToString(DisplayFormat);
                }

                Eventful.InvokeOnValueChanged();
            }
            finally
            {
                _ignoreEvents--;
            }
        }

        /// <summary>
        /// Shifts the range to start at zero, wraps against its width, then shifts back.
        /// </summary>
        public static float WrapInclusive(float value, float min, float max)
        {
            return min + MathUtilities.WrapInclusive(value - min, max - min);
        }

        void OnSliderChanged(float value)
        {
            if (_ignoreEvents > 0) return;
            SetValue(value, true);
        }

        void OnTextChanged(string text)
        {
            if (_ignoreEvents > 0) return;

            // Unparseable partial text, such as a lone minus sign, is ignored until the edit ends.
            // Parsing uses the current culture.
            if (float.TryParse(text, out var val))
            {
                SetValue(val, false);
            }
        }

        void OnTextEndEdit(string text)
        {
            // A valid entry is sent again with text formatting on, so the field is shown in the
            // display format. Invalid text is replaced by the current value, or "~" when there is
            // no single value.
            if (float.TryParse(text, out var val))
            {
                SetValue(val);
            }
            else
            {
                Text = Value.Value.Value.TryGetValue(out val)
                    ? Value.MinutesInput ? FormatMinutesToHHMM((int)val) : val.ToString(DisplayFormat)
                    : "~";
            }
        }

        protected override void OnValueChangedFrom(SliderData from)
        {
            if (from == null)
                return;
            // Each of the five bindings made in OnValueChangedTo is undone here, so the old data
            // no longer moves this slider.
            from.Min.UnBindTo(SetMin);
            from.Max.UnBindTo(SetMax);
            from.Wrap.UnBindTo(SetWrap);
            from.WholeNumbers.UnBindTo(SetWholeNumbers);
            from.Value.UnBindTo(SetValue);
        }

        protected override void OnValueChangedTo(SliderData to)
        {
            if (to == null)
                return;
            to.Min.BindTo(SetMin);
            to.Max.BindTo(SetMax);
            to.Wrap.BindTo(SetWrap);
            to.WholeNumbers.BindTo(SetWholeNumbers);
            to.Value.BindTo(SetValue);
        }

        // The slider's range clamps its own value: that is no value the data set, so it is not sent on.
        void SetMin(float min) { _ignoreEvents++; Slider.minValue = min; _ignoreEvents--; }
        void SetMax(float max) { _ignoreEvents++; Slider.maxValue = max; _ignoreEvents--; }

        void SetWrap(SliderWrapMode wrap)
        {
            // Affects only later SetValue calls; the current slider position is not wrapped again.
            WrapMode = wrap;
        }

        void SetWholeNumbers(bool wholeNumbers)
        {
            // From here on, the slider rounds its own value when this is on.
            Slider.wholeNumbers = wholeNumbers;
        }

        static string FormatMinutesToHHMM(int minutes)
        {
            // Integer division and remainder split the total: 135 gives 2 hours and 15 minutes,
            // shown as "02:15".
            int hours = minutes / 60;
            int minutesRemainder = minutes % 60;
            return $"{hours:D2}:{minutesRemainder:D2}";
        }
    }
}
