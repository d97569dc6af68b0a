/*
 * Edits a VectorFieldData with one input field and label per named number, creating them on demand
 * and keeping them for reuse. When new data arrives, the view subscribes to its number list and
 * its grid colour flag; when the data is replaced, those subscriptions are undone. Each input's
 * text changes go to its number's OnTextChanged. BoundNumbers records which handler sits on which
 * input, so a list change can remove exactly those handlers before binding the new contents. While
 * enabled, a unit preference change re-raises the value's change notification if any number uses
 * localised units.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using LocalisationUnits;

namespace Deets
{
    public class VectorFieldView : FieldView<VectorFieldData>
    {
        [field: SerializeField] public Transform ChildContentRoot { get; private set; }

        [field: SerializeField] public LabelledFieldView LabelledFieldViewTemplate { get; private set; }

        [field: SerializeField] public InputFieldView InputFieldViewTemplate { get; private set; }

        /// <summary>
        /// Children follow this view's interactability, and children bound later copy it in
        /// OnValuesChangedTo.
        /// </summary>
        public override bool FieldIsInteractable
        {
            set
            {
                base.FieldIsInteractable = value;
                
                foreach (var childField in ChildFields)
                    childField.FieldIsInteractable = base.FieldIsInteractable;
            }
        }

        private readonly List<InputFieldView> ChildFields = new List<InputFieldView>();

        /// <summary>
        /// Index i holds the NamedNumber whose handler is attached to ChildFields[i].
        /// </summary>
        private readonly List<NamedNumber> BoundNumbers = new List<NamedNumber>();

        /// <summary>
        /// Colours for the first three inputs while the grid override is on, in X, Y, Z order.
        /// </summary>
        private static readonly ElevationColors[] CoordinateColors = new ElevationColors[]
        {
            ElevationColors.GridX,
            ElevationColors.GridY,
            ElevationColors.GridZ 
        };

        protected virtual void OnEnable()
        {
            // Subscribed only while enabled, so disabled views ignore unit changes.
            LocalisationPrefs.Units.OnValueChanged += OnLocalisationUnitsChanged;
        }

        protected virtual void OnDisable()
        {
            LocalisationPrefs.Units.OnValueChanged -= OnLocalisationUnitsChanged;
        }

        private void OnLocalisationUnitsChanged()
        {
            if (Value == null)
                return;
            
            foreach (var namedNumber in Value.Values)
            {
                // One notification is enough, so the loop stops at the first number that uses
                // distance units.
                if (namedNumber.UnitsDecimalPlaces >= 0)
                {
                    Eventful.InvokeOnValueChanged();
                    return;
                }
            }
        }

        #region Eventful

        /// <summary>
        /// Kept so that the same delegate instance can be removed from the old list.
        /// </summary>
        private Action _onCollectionModified;
        
        protected override void OnValueChangedFrom(VectorFieldData from)
        {
            // null means there was no earlier data, so there is nothing to unbind.
            if (from == null)
                return;
            
            if (_onCollectionModified != null)
            {
                from.Values.OnCollectionModified -= _onCollectionModified;
                _onCollectionModified = null;
            }
            
            OnValuesChangedFrom(from.Values);
            from.GridVisualOverride.UnBindTo(SetGridVisualOverride);
        }

        protected override void OnValueChangedTo(VectorFieldData to)
        {
            if (to == null)
                return;
            
            // A collection change removes the old text handlers before adding handlers again.
            _onCollectionModified = () =>
            {
                // Handlers come off through BoundNumbers because the list already holds the new
                // numbers, so pairing by its contents would miss the old handlers.
                UnbindNumbers();
                OnValuesChangedTo(to.Values);
            };
            to.Values.OnCollectionModified += _onCollectionModified;
            
            OnValuesChangedTo(to.Values);
            to.GridVisualOverride.BindTo(SetGridVisualOverride);
        }

        /// <summary>
        /// Removes each number's text handler from the child at the same index.
        /// </summary>
        private void OnValuesChangedFrom(EventfulList<NamedNumber> values)
        {
            if (values.IsNullOrEmpty())
                return;
            
            for (var i = 0; i < values.Count; i++)
            {
                var namedNumber = values[i];
                var childField = ChildFields[i];
                
                childField.Value.Text.OnValueChangedTo -= namedNumber.OnTextChanged;
            }
        }
        
        private void UnbindNumbers()
        {
            // Stops at the shorter of the two lists.
            for (var i = 0; i < BoundNumbers.Count && i < ChildFields.Count; i++)
                ChildFields[i].Value.Text.OnValueChangedTo -= BoundNumbers[i].OnTextChanged;
            BoundNumbers.Clear();
        }
        
        private void OnValuesChangedTo(EventfulList<NamedNumber> values)
        {
            // Cleared first, so an empty list leaves no stale entries.
            BoundNumbers.Clear();
            if (values.IsNullOrEmpty())
                return;
            
            // Children are only ever added. Example: going from three numbers to two keeps the
            // third child, which the last loop hides.
            while (ChildFields.Count < values.Count)
            {
                var fieldView = Instantiate(InputFieldViewTemplate, ChildContentRoot);
                fieldView.Value = new InputFieldData(useOnEndEdit: true);
                ChildFields.Add(fieldView);
                
                // A labelled wrapper is created next to each input and attached to it with
                // SetField.
                Instantiate(LabelledFieldViewTemplate, ChildContentRoot).SetField(fieldView);
            }

            for (var i = 0; i < values.Count; i++)
            {
                var namedNumber = values[i];
                var childField = ChildFields[i];

                childField.Label.Text = namedNumber.Name;
                childField.Value.Text.Value = namedNumber.ValueDisplayString;
                // Localised values use TextMeshPro's standard free text content type; plain
                // numbers use its decimal number type.
                childField.Value.ContentType.Value = namedNumber.UnitsDecimalPlaces >= 0
                    ? TMP_InputField.ContentType.Standard
                    : TMP_InputField.ContentType.DecimalNumber;
                
                childField.Value.Text.OnValueChangedTo += namedNumber.OnTextChanged;
                BoundNumbers.Add(namedNumber);
                // New and reused children take this view's current interactability.
                childField.FieldIsInteractable = FieldIsInteractable;
                childField.gameObject.SetActive(true);
                childField.Label.gameObject.SetActive(true);
            }
            
            // Extra children have no handlers, and both they and their labels are hidden.
            for (var i = values.Count; i < ChildFields.Count; i++)
            {
                ChildFields[i].Label.gameObject.SetActive(false);
                ChildFields[i].gameObject.SetActive(false);
            }
        }

        private void SetGridVisualOverride(bool isOverride)
        {
            // Only the first three existing children get axis colours; for example, with two
            // children only the X and Y colours are set.
            for (var i = 0; i < CoordinateColors.Length && i < ChildFields.Count; i++)
            {
                // Skips children that are missing or already destroyed.
                if (!ChildFields[i].IsNullOrDestroyed())
                    ChildFields[i].Value.ColourOverride.Value = isOverride ? CoordinateColors[i] : ElevationColors.None;
            }
        }

        #endregion
    }
}
