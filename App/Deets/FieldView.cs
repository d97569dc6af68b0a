/*
 * Base classes for views that each show one EventfulField. The non-generic FieldView holds the
 * field, its label and its interactability, and TrySetField moves the change subscription from the
 * old field to the new one before refreshing. FieldView<T> lazily creates an eventful value.
 * Writes to that value are converted and pushed into the field, and field changes are forced back
 * into it. Each from/to change first rebinds any DataIsInteractable on the data and then calls the
 * subclass hooks; subclasses can override Convert to map between T and the field's value type.
 */
using System;
using UnityEngine;

namespace Deets
{
    public interface IFieldView<T> : IFieldView
    {
        T Value { get; set; }
        IEventfulValue<T> Eventful { get; }

        /// <summary>
        /// Bridges the untyped Value to the typed one with a cast, so a value of the wrong type
        /// throws InvalidCastException.
        /// </summary>
        object IFieldView.Value
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public abstract class FieldView : MonoBehaviour, IFieldView
    {
        [field: SerializeField]
        public LabelledFieldView Label { get; private set; }

        public EventfulField Field { get; private set; }

        public bool IsReadonlyField { get; private set; }

        private bool _fieldIsInteractable = true;
        public virtual bool FieldIsInteractable
        {
            get => _fieldIsInteractable;
            // A read-only field stays non-interactable whatever is assigned. Overriding setters
            // read FieldIsInteractable back after calling base so that they get this result.
            set => _fieldIsInteractable = !IsReadonlyField && value;
        }

        protected void OnInteractableDataChanged(bool value) => FieldIsInteractable = value;

        public virtual bool StretchLabel
        {
            get => false;
            set
            {
            }
        }

        /// <summary>
        /// This explicit implementation throws, and FieldView&lt;T&gt; re-implements it with
        /// working accessors.
        /// </summary>
        object IFieldView.Value
        {
            get => throw new NotImplementedException();
            set => throw new NotImplementedException();
        }

        public virtual bool CanHandleField(EventfulField field)
        {
            return false;
        }

        public void SetLabel(LabelledFieldView label)
        {
            if (Label == label)
            {
                return;
            }

            Label = label;
            if (Label != null)
            {
                Label.SetField(this);
            }
        }

        public bool TrySetField(EventfulField field)
        {
            if (!CanHandleField(field))
            {
                return false;
            }

            // Unsubscribing from the previous field's value stops old data from driving this view.
            if (Field.Value != null)
            {
                Field.Value.OnValueChanged -= OnValueChanged;
            }

            if (Label != null)
            {
                Label.Set(field.Name, field.OnClick);
            }

            Field = field;
            // IsReadonlyField must be set before FieldIsInteractable, because the setter reads it.
            IsReadonlyField = field.IsReadOnly;
            FieldIsInteractable = !field.IsReadOnly;
            if (Field.Value != null)
            {
                Field.Value.OnValueChanged += OnValueChanged;
            }

            // By default this calls OnValueChanged, which in FieldView<T> pulls the new field's
            // value into the view.
            OnFieldChanged();
            return true;
        }

        protected virtual void OnFieldChanged()
        {
            OnValueChanged();
        }

        protected virtual void OnValueChanged()
        {
        }

        public virtual bool HasError => false;
        public virtual void Clear()
        {
        }

        protected virtual void Awake()
        {
            if (Label != null)
            {
                Label.SetField(this);
            }
        }

        public virtual void OnDestroy()
        {
            if (Field.Value != null)
            {
                Field.Value.OnValueChanged -= OnValueChanged;
            }

            if (Label != null)
            {
                // The label is destroyed together with this view.
                Destroy(Label.gameObject);
                Label = null;
            }
        }
     }

    public abstract class FieldView<T> : FieldView, IFieldView<T>
    {
        private EventfulValue<T> _eventful;
        public IEventfulValue<T> Eventful
        {
            get
            {
                if (_eventful != null)
                {
                    return _eventful;
                }

                // Created on first access and seeded with DefaultValue. Every later change is
                // converted to the field's value type and written into the field's value, if there
                // is one.
                _eventful = new EventfulValue<T>(DefaultValue);
                _eventful.OnValueChanged += () =>
                {
                    if (Field.Value != null)
                    {
                        Field.Value.Value = Convert(Eventful.Value, Field.Value.ValueType);
                    }
                };

                return _eventful;
            }
        }

        protected virtual T DefaultValue => default;

        public T Value
        {
            get => Eventful.Value;
            set => Eventful.Value = value;
        }

        object IFieldView.Value
        {
            get => Value;
            set => Value = Convert(value);
        }

        protected sealed override void OnValueChanged()
        {
            base.OnValueChanged();
            // The value is forced, so the view is refreshed even when the incoming value equals
            // the current one.
            Eventful.ForceSetValue(Convert(Field.Value.Value));
        }

        protected abstract void OnValueChangedFrom(T from);

        protected abstract void OnValueChangedTo(T to);

        protected override void Awake()
        {
            base.Awake();

            // The hooks run at once for the current value. OnDestroy mirrors this with
            // invoke-and-unregister, so the last value is unbound.
            Eventful.InvokeAndRegisterOnValueChangedFromTo(OnValueChangedFromInternal, OnValueChangedToInternal);
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            Eventful.InvokeAndUnregisterOnValueChangedFromTo(OnValueChangedFromInternal, OnValueChangedToInternal);
        }

        private void OnValueChangedFromInternal(T from)
        {
            // Data that implements IDeetsInteractableData controls interactability only while it
            // is the current value.
            if (from is IDeetsInteractableData dos && dos.DataIsInteractable != null)
            {
                dos.DataIsInteractable.UnBindTo(OnInteractableDataChanged);
            }

            OnValueChangedFrom(from);
        }

        private void OnValueChangedToInternal(T to)
        {
            if (to is IDeetsInteractableData dos && dos.DataIsInteractable != null)
            {
                dos.DataIsInteractable.BindTo(OnInteractableDataChanged);
            }

            OnValueChangedTo(to);
        }

        protected virtual T Convert(object value)
        {
            return (T)value;
        }

        protected virtual object Convert(T mixed, Type type)
        {
            return mixed;
        }

        public override void Clear()
        {
            Eventful.Value = default;
        }

        public override bool CanHandleField(EventfulField field)
        {
            // Accepts fields whose value type can be assigned to T. For example, a view with T =
            // object accepts any field.
            return typeof(T).IsAssignableFrom(field.Value.ValueType);
        }
    }
}
