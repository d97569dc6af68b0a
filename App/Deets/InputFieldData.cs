/*
 * Holds the state of a text input field as observable values for text, placeholder, content type,
 * error, interactability and colour, plus fixed editing flags set once in the constructor. Input
 * reaches the data through the SetText delegate, which writes into Text unless the input is empty
 * and empty input is disallowed.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Deets
{
    public class InputFieldData : IDeetsInteractableData
    {
        public EventfulValue<MixedValue<string>> Text { get; }
        public EventfulValue<string> Placeholder { get; }
        public EventfulValue<TMP_InputField.ContentType> ContentType { get; }
        public EventfulValue<string> Error { get; }

        public bool UseOnEndEdit { get; }
        public bool AllowEmptyInput { get; }
        public bool IsMultiline { get; }

        public UnityAction<string> SetText { get; }

        public EventfulValue<bool> DataIsInteractable { get; } = new (true);
        public const ElevationColors DefaultColour = ElevationColors.Elevation2;
        /// <summary>
        /// Starts at the same elevation as DefaultColour.
        /// </summary>
        public EventfulValue<ElevationColors> ColourOverride = new (ElevationColors.Elevation2);
        
        public InputFieldData(string text = null, string placeholder = null, TMP_InputField.ContentType contentType = TMP_InputField.ContentType.Standard, string error = null, bool useOnEndEdit = false, bool allowEmptyInput = true, bool isMultiline = false)
        {
            Text = new EventfulValue<MixedValue<string>>(text);
            Placeholder = new EventfulValue<string>(placeholder);
            ContentType = new EventfulValue<TMP_InputField.ContentType>(contentType);
            Error = new EventfulValue<string>(error);
            UseOnEndEdit = useOnEndEdit;
            AllowEmptyInput = allowEmptyInput;
            IsMultiline = isMultiline;

            // With AllowEmptyInput false, a null or empty string returns early and leaves Text
            // unchanged; any other string replaces the stored value.
            SetText = a =>
            {
                if (!AllowEmptyInput && string.IsNullOrEmpty(a))
                    return;
                
                Text.ReplaceMixedValue(a);
            };
        }
    }
}
