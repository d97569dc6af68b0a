/*
 * One editable row of an array field: an input for the value, plus the inherited label used as
 * placeholder text and the inherited click action that ArrayFieldView uses to remove the row. When
 * Field is not assigned, OnValidate looks for one among the children.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Deets
{
    public class ArrayItemView : LabelledButton
    {
        [field: SerializeField] public TMP_InputField Field { get; private set; }
        public string Placeholder { get => Label.text; set => Label.text = value; }

        protected override void OnValidate()
        {
            base.OnValidate();
            if (Field == null)
                Field = GetComponentInChildren<TMP_InputField>();
        }

        public void Set(string text, string placeholder, TMP_InputField.ContentType contentType, UnityAction onClick)
        {
            Field.text = text;
            Field.contentType = contentType;
            // Hands the placeholder and click action to the LabelledButton base.
            Set(placeholder, onClick);
        }
    }
}
