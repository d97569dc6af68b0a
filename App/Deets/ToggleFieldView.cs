/*
 * Shows a possibly mixed bool field on a Toggle, with MixedIcon marking the mixed state. The
 * toggle is bound to the field's eventful value in Awake and unbound in OnDestroy. Values arrive
 * as bool or MixedValue<bool> and convert back to a plain bool when the target type is bool. Set
 * lets code assign a value and listen for definite changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Deets
{
    public class ToggleFieldView : FieldView<MixedValue<bool>>, IToggleFieldView
    {
        [field: SerializeField] public Toggle Toggle { get; private set; }
        
        [field: SerializeField] public GameObject MixedIcon { get; private set; }

        public ToggleGroup Group
        {
            get => Toggle.group;
            set => Toggle.group = value;
        }

        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                
                // A TBToggleBinary uses its own SetInteractable; any other toggle uses the general
                // one.
                if (Toggle is TBToggleBinary toggle)
                    toggle.SetInteractable(base.FieldIsInteractable);
                else
                    Toggle.SetInteractable(base.FieldIsInteractable);
            }
        }
        
        public override bool StretchLabel => true;

        /// <summary>
        /// Before a value is set, the default is the toggle's current state, or false when there is
        /// no toggle.
        /// </summary>
        protected override MixedValue<bool> DefaultValue => Toggle != null ? Toggle.isOn : false;

        /// <summary>
        /// Also accepts fields whose value type is plain bool, not only MixedValue&lt;bool&gt;.
        /// </summary>
        public override bool CanHandleField(EventfulField field) => base.CanHandleField(field) || field.Value.ValueType == typeof(bool);

        protected override MixedValue<bool> Convert(object value)
        {
            if (value is MixedValue<bool> anywhere)
                return anywhere;
            if (value is bool isOn)
                return new MixedValue<bool>(isOn);
            throw Unhandled.GetUnhandledException(value);
        }

        protected override object Convert(MixedValue<bool> mixed, Type type)
        {
            if (type != typeof(bool))
                return base.Convert(mixed, type);
            
            return mixed.Value;
        }

        #region Overrides

        protected override void Awake()
        {
            base.Awake();
            
            Toggle.Bind(Eventful);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            
            Toggle.UnBind(Eventful);
        }

        protected override void OnValueChangedFrom(MixedValue<bool> from)
        {
        }

        protected override void OnValueChangedTo(MixedValue<bool> to)
        {
            if (MixedIcon == null)
                return;
            
            // A TBToggleBinary on the icon shows the mixed state itself; otherwise the icon object
            // is shown only while the value is mixed.
            if (MixedIcon.TryGetComponent(out TBToggleBinary binary))
            {
                binary.SetMixedValue(to.IsMixed);
            }
            else
            {
                MixedIcon.SetActive(to.IsMixed);
            }
        }

        #endregion

        /// <summary>
        /// Sets a value and, if a callback is given, calls it for each later change that holds a
        /// single value; mixed values are skipped. Each call with a callback adds another handler,
        /// and none is removed here.
        /// </summary>
        public IToggleFieldView Set(bool isOn, Action<bool> onValueChanged = null)
        {
            Value = isOn;
            if (onValueChanged != null)
            {
                Eventful.OnValueChangedTo += value =>
                {
                    if (value.TryGetValue(out bool actualValue))
                    {
                        onValueChanged.Invoke(actualValue);
                    }
                };
            }
            return this;
        }
    }
}
