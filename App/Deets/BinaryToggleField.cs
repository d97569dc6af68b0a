/*
 * Holds a bool that may be mixed, together with its on and off labels and a label width. The view
 * binds TBToggleBinary to that value and unbinds it from the previous data when the data is
 * swapped. Besides the base cases, the view also accepts any plain bool field.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
    public class BinaryToggleFieldData : IDeetsInteractableData
    {
        public EventfulValue<MixedValue<bool>> Value { get; } = new EventfulValue<MixedValue<bool>>();
        public readonly string OnLabel;
        public readonly string OffLabel;
        /// <summary>
        /// Applied as the minimum width of ToggleLayout.
        /// </summary>
        public readonly float LabelWidth = 110;
        public EventfulValue<bool> DataIsInteractable { get; } = new EventfulValue<bool>(true);

        public BinaryToggleFieldData()
        {
            OnLabel = "On";
            OffLabel = "Off";
        }

        public BinaryToggleFieldData(bool value)
        {
            this.Value.Value = value;
            OnLabel = "On";
            OffLabel = "Off";
        }

        /// <summary>
        /// Leaves Value at its default; only the labels and width are set.
        /// </summary>
        public BinaryToggleFieldData(string onLabel, string offLabel, float labelWidth = 110)
        {
            OnLabel = onLabel;
            OffLabel = offLabel;
            LabelWidth = labelWidth;
        }
    }

    public class BinaryToggleField : FieldView<BinaryToggleFieldData>
    {
        [field: SerializeField] public TBToggleBinary Toggle { get; private set; }
        [field: SerializeField] public GameObject MixedIcon { get; private set; }
        [field: SerializeField] public LayoutElement ToggleLayout { get; private set; }

        public override bool StretchLabel => true;

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                Toggle.SetInteractable(base.FieldIsInteractable);
            }
        }

        public override bool CanHandleField(EventfulField field)
        {
            // Accepts plain bool fields in addition to whatever the base accepts.
            return base.CanHandleField(field) || field.Value.ValueType == typeof(bool);
        }

        /// <summary>
        /// Built from the toggle's current on/off state.
        /// </summary>
        protected override BinaryToggleFieldData DefaultValue => new BinaryToggleFieldData(Toggle.isOn);

        protected override void OnValueChangedFrom(BinaryToggleFieldData from)
        {
            if (from == null)
                return;

            Toggle.UnBind(from.Value);
        }

        protected override void OnValueChangedTo(BinaryToggleFieldData to)
        {
            if (to == null)
                return;

            ToggleLayout.minWidth = to.LabelWidth;

            Toggle.Bind(to.Value);
            // Shows the mixed state as it is at the moment of assignment.
            MixedIcon.SetActive(to.Value.Value.IsMixed);
            Toggle.SetLabels(to.OnLabel, to.OffLabel);
        }

        /// <summary>
        /// Writes into the current data's value. Each call adds another handler, and the callback
        /// fires only for values that are not mixed.
        /// </summary>
        public BinaryToggleField Set(bool isOn, System.Action<bool> onValueChanged)
        {
            Value.Value.Value = isOn;

            if (onValueChanged != null)
            {
                Eventful.Value.Value.OnValueChangedTo += (value) =>
                {
                    if(value.TryGetValue(out var val))
                        onValueChanged(val);
                };
            }
            return this;
        }
    }
}
