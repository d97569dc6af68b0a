/*
 * Pairs tab labels with a selected tab index held as an eventful int. The view asks for a
 * stretched label and passes interactivity on to the tabbed toggle. Its data-change hooks are
 * empty.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Deets
{
    public class TabbedToggleFieldData : IDeetsInteractableData
    {
        public string[] TabLabels { get; }
        public EventfulValue<int> Value { get; } = new EventfulValue<int>();

        public TabbedToggleFieldData(int defaultValue, params string[] tabLabels)
        {
            // The index is set after the eventful value has been created with its default, so this
            // assignment is the first change it sees.
            Value.Value = defaultValue;
            TabLabels = tabLabels;
        }
    }

    public class TabbedToggleField : FieldView<TabbedToggleFieldData>
    {
        [field: SerializeField] public TBToggleTabbed Toggle { get; private set; }

        public override bool StretchLabel => true;

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                Toggle.SetInteractable(FieldIsInteractable);
            }
        }

        protected override void OnValueChangedFrom(TabbedToggleFieldData from) { }
        protected override void OnValueChangedTo(TabbedToggleFieldData to) { }
    }
}
