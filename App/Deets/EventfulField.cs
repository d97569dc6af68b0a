using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.Events;
using TELSANIA.Constants;

namespace Deets
{
    /// <summary>
    /// Describes one editable entry: its label, the value it edits, whether it is read-only, an
    /// optional click action and an optional view type it is limited to.
    /// </summary>
    public readonly struct EventfulField
    {
        public readonly string Name;
        public readonly IEventfulValue Value;
        public readonly bool IsReadOnly;
        public readonly UnityAction OnClick;
        public readonly Type ViewTypeHint;

        public EventfulField(string name, IEventfulValue value, bool isReadOnly = false, UnityAction onClick = null, Type viewTypeHint = null)
        {
            Name = name;
            Value = value;
            IsReadOnly = isReadOnly;
            OnClick = onClick;
            ViewTypeHint = viewTypeHint;
        }

        /// <summary>
        /// Prints as "Name(ValueType: Value)" for debugging.
        /// </summary>
        public override string ToString() => $"{Name}({Value?.ValueType}: {Value.Value})";

        /// <summary>
        /// A field with no hint may go to any view; a field with a hint is skipped by every view
        /// except the one of that exact type.
        /// </summary>
        public bool ShouldSkipField(Type viewType) => ViewTypeHint != null && ViewTypeHint != viewType;

        public static EventfulField Create<T>(string name, T value, bool isReadOnly = false, UnityAction onClick = null, Type viewTypeHint = null) => new EventfulField(name, new EventfulValue<T>(value), isReadOnly, onClick, viewTypeHint);
        public static EventfulField Create<T>(string name, EventfulValue<T> value, bool isReadOnly = false, UnityAction onClick = null, Type viewTypeHint = null) => new EventfulField(name, value, isReadOnly, onClick, viewTypeHint);

        /// <summary>
        /// Generates a field to view List of EventfulFields based on the properties of this object, and their IEventfulValue type.
        /// </summary>
        public static List<EventfulField> GetFields(object obj)
        {
            // Per-object overrides are keyed by the raw field name, not the display name, and are
            // applied last below, so they win over the attribute and over IsInitOnly.
            ReadonlyFieldOverrides.TryGetOverrides(obj, out var readOnlyOverrides);

            var fields = new List<EventfulField>();
            // Non-public fields count when they carry a display name (auto-properties carry theirs on their backing field, [field: DisplayName]).
            var allFields = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Concat(obj.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy),
                System.Linq.Enumerable.Where(obj.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance), f => DisplayNameAttribute.Get(f) != null)));
            // Fields of base classes come before fields of derived classes.
            allFields.InsertionSort(CompareWithBaseTypeFirst);
            foreach (var field in allFields)
            {
                if (HideFieldAttribute.Get(field))
                    continue;

                string fieldName = GetFieldName(field);
                string fieldKey = field.Name;

                bool isReadOnly;
                var value = field.GetValue(obj);
                // Fields that hold an IEventfulValue or IDeetsInteractableData are editable even
                // when the field itself is readonly, since edits change the held object rather
                // than reassign the field.
                if (value is IEventfulValue eventfulValue)
                {
                    isReadOnly = false;
                }
                else if (value is IDeetsInteractableData interactableData)
                {
                    eventfulValue = BindEventfulValue(obj, field, value);
                    isReadOnly = false;
                }
                else
                {
                    eventfulValue = BindEventfulValue(obj, field, value);
                    isReadOnly = field.IsInitOnly;
                }

                if (ReadOnlyAttribute.Get(field))
                {
                    isReadOnly = true;
                }

                var viewTypeHint = ViewTypeHintAttribute.Get(field);

                // For example, an override of false makes a field marked with ReadOnlyAttribute
                // editable again.
                if (readOnlyOverrides != null && readOnlyOverrides.TryGetValue(fieldKey, out var readOnlyOverride))
                    isReadOnly = readOnlyOverride;

                var eventfulField = new EventfulField(fieldName, eventfulValue, isReadOnly, null, viewTypeHint);
                var displayIndex = FieldDisplayIndexAttribute.Get(field);
                // A negative display index appends. Otherwise the field is inserted at its index,
                // or appended when the index is past the number of fields added so far, because
                // fields are inserted in sorted order.
                if (displayIndex < 0)
                    fields.Add(eventfulField);
                else
                    fields.Insert(Math.Min(displayIndex, fields.Count), eventfulField);
            }
            return fields;
        }

        private static readonly Type[] OneType = new Type[1];

        /// <summary>
        /// Returns 1 when a is declared in a subclass of b's type, so base-type fields sort first.
        /// Fields of the same type or of unrelated types compare equal.
        /// </summary>
        private static int CompareWithBaseTypeFirst(FieldInfo a, FieldInfo b)
        {
            var declaringTypeA = a.DeclaringType;
            var declaringTypeB = b.DeclaringType;
            if (declaringTypeA != declaringTypeB)
            {
                if (declaringTypeA.IsSubclassOf(declaringTypeB))
                    return 1;
                else if (declaringTypeB.IsSubclassOf(declaringTypeA))
                    return -1;
            }
            return 0;
        }

        /// <summary>
        /// Creates an EventfulValue bound to the specific target/field values, to be used by fields, and binds so that changes to the value are applied.
        /// </summary>
        public static IEventfulValue BindEventfulValue(object target, FieldInfo field, object value)
        {
            // This array is shared and overwritten on every call to avoid allocating a new one.
            OneType[0] = field.FieldType;
            var eventfulType = typeof(EventfulValue<>).MakeGenericType(OneType);
            var eventful = (IEventfulValue)Activator.CreateInstance(eventfulType);
            eventful.Value = value;

            // Edits to a readonly field are undone: every change restores the value captured at
            // bind time, so the view springs back.
            if (field.IsInitOnly) // ReadOnly
            {
                eventful.OnValueChanged += () => eventful.Value = value;
            }
            else
            {
                // Writable fields get each change written straight back to the target object.
                eventful.OnValueChanged += () => field.SetValue(target, eventful.Value);
            }
            return eventful;
        }

        public static string GetFieldName(FieldInfo field)
        {
            // Fields named in camelCase. We either take the name of the DisplayNameAttribute, or format the camelCase into a nice label
            return DisplayNameAttribute.Get(field) ?? TELSANIA.Constants.StringFormatUtilities.ToFriendlyName(field.Name);
        }
    }
}
