/*
 * Shows a NamedAction as a button: the label comes from its name, and a click invokes whatever
 * action is current. Because NamedAction is replaced as a whole, OnClick and Text build a new
 * NamedAction and assign it to Value, which reruns OnValueChangedTo. The button is interactable
 * only while an action is present.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
    public class ButtonFieldView : FieldView<NamedAction>, IButtonFieldView
    {
        [field: SerializeField] public Button Button { get; private set; }
        [field: SerializeField] public TMP_Text TextComponent { get; private set; }

        public event UnityAction OnClick
        {
            // Adding a handler to an empty action makes the button interactable through
            // OnValueChangedTo.
            add => Value = new NamedAction(Value.Name, Value.Action + value);
            remove => Value = new NamedAction(Value.Name, Value.Action - value);
        }

        public override bool StretchLabel => true;

        public string Text { get => Value.Name; set => Value = new NamedAction(value, Value.Action); }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                Button.SetInteractable(FieldIsInteractable);
            }
        }

        protected override void Awake()
        {
            base.Awake();
            // Reads Value when clicked, so later replacements take effect without registering
            // again.
            Button.onClick.AddListener(() => Value.Action?.Invoke());
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            Button.onClick.RemoveAllListeners();
        }

        protected override void OnValueChangedFrom(NamedAction from) { }

        protected override void OnValueChangedTo(NamedAction value)
        {
            if (TextComponent != null)
                TextComponent.text = value.Name;
            // Ties interactability to having an action, overriding any earlier FieldIsInteractable
            // setting on each value change.
            FieldIsInteractable = value.Action != null;
        }

        /// <summary>
        /// Accepts only fields whose exact type is NamedAction.
        /// </summary>
        public override bool CanHandleField(EventfulField field) => field.Value.ValueType == typeof(NamedAction);

        public IButtonFieldView Set(NamedAction data)
        {
            Value = data;
            return this;
        }

        public IButtonFieldView Set(string buttonText, UnityAction onClick) => Set(new NamedAction(buttonText, onClick));
    }
}
