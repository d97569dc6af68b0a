/*
 * An asset that lists the field view prefabs used to show EventfulFields and the label prefab
 * attached to them. TryGetView picks a view for a field, preferring one whose exact type equals
 * the field's ViewTypeHint and otherwise taking the first that can handle the field. TypeToField
 * lazily maps each view's concrete type and every interface it implements to one view, storing
 * null where the choice is ambiguous. OnValidate drops that cache after edits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Deets
{
    [CreateAssetMenu(menuName = "Deets/FieldViewList")]
    public class FieldViewList : ScriptableObject
    {
        /// <summary>
        /// Scratch table used only while TypeToField is being built and cleared before and after.
        /// It records the tied depth for interface entries that have become null.
        /// </summary>
        private static readonly Dictionary<Type, int> TypeToImplementationLevel = new();

        private Dictionary<Type, IFieldView> _typeToField;
        [field: SerializeField]
        public LabelledFieldView LabelledFieldView { get; private set; }
        [field: SerializeField]
        public List<FieldView> FieldViews { get; private set; }

        protected virtual void OnValidate()
        {
            _typeToField = null;
        }

        public bool TryGetView(EventfulField field, out FieldView view)
        {
            if (field.ViewTypeHint != null)
            {
                for (var i = 0; i < FieldViews.Count; i++)
                {
                    view = FieldViews[i];
                    if (view != null && view.GetType() == field.ViewTypeHint && view.CanHandleField(field))
                    {
                        return true;
                    }
                }
            }

            // Second pass: the first capable view in list order wins, and null entries are
            // reported and skipped.
            for (var i = 0; i < FieldViews.Count; i++)
            {
                view = FieldViews[i];
                if (view == null)
                {
                    Debug.LogWarning($"Field {i} is null", this);
                    continue;
                }

                if (view.CanHandleField(field))
                {
                    return true;
                }
            }

            view = null;
            return false;
        }

        public Dictionary<Type, IFieldView> TypeToField
        {
            get
            {
                // Built once, then cached until OnValidate resets it.
                if (_typeToField != null || FieldViews == null)
                {
                    return _typeToField;
                }

                TypeToImplementationLevel.Clear();
                _typeToField = new Dictionary<Type, IFieldView>();
                foreach (var view in FieldViews)
                {
                    if (view == null)
                    {
                        continue;
                    }

                    var type = view.GetType();
                    TryGatherType(type, view);

                    var interfaceTypes = type.GetInterfaces();
                    foreach (var interfaceType in interfaceTypes)
                    {
                        TryGatherType(interfaceType, view);
                    }
                }

                TypeToImplementationLevel.Clear();
                return _typeToField;
            }
        }

        private void TryGatherType(Type type, IFieldView view)
        {
            if (_typeToField.TryGetValue(type, out var existingView))
            {
                if (type.IsInterface)
                {
                    var interfaceName = type.Name;
                    var existingViewImplementationLevel =
                        existingView != null
                        ? GetImplementationLevel(existingView.GetType(), interfaceName)
                        : TypeToImplementationLevel[type];
                    var newViewImplementationLevel = GetImplementationLevel(view.GetType(), interfaceName);

                    if (existingViewImplementationLevel < newViewImplementationLevel)
                    {
                        return;
                    }

                    if (existingViewImplementationLevel > newViewImplementationLevel)
                    {
                        _typeToField[type] = view;
                        return;
                    }

                    TypeToImplementationLevel[type] = newViewImplementationLevel;
                }

                _typeToField[type] = null;
            }
            else
            {
                _typeToField.Add(type, view);
            }
        }

        /// <summary>
        /// Counts how many consecutive base classes also implement the interface, found by name.
        /// For C : B : A where only A declares I, C gives 2, B gives 1 and A gives 0.
        /// </summary>
        private static int GetImplementationLevel(Type implementer, string interfaceName)
        {
            var level = 0;
            while ((implementer = implementer.BaseType) != null)
            {
                if (implementer.GetInterface(interfaceName) == null)
                {
                    break;
                }

                level++;
            }

            return level;
        }

        public bool TryGetField(Type type, out IFieldView field)
        {
            // A null entry, meaning an ambiguous type, counts as not found.
            return TypeToField.TryGetValue(type, out field) && field != null;
        }

        public bool TryGetField<T>(out T field)
            where T : IFieldView
        {
            if (TryGetField(typeof(T), out var f))
            {
                field = (T)f;
                return true;
            }

            field = default;
            return false;
        }

        /// <summary>
        /// Creates a label under the field's parent only if the field has none. The returned label
        /// is read back from the field, so this relies on SetField linking the new label to the
        /// field.
        /// </summary>
        public LabelledFieldView InstantiateLabel(IFieldView field)
        {
            var parent = field.transform.parent;
            if (field.Label == null)
            {
                Instantiate(LabelledFieldView, parent, false).SetField(field);
            }

            return  field.Label;
        }
    }
}
