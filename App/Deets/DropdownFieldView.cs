/*
 * Edits an integer selection index through a TMP_Dropdown that is bound to the view's eventful
 * value. Set supplies the options along with either an index or the option string to select.
 * ValueString converts between the index and the option text, and HasError reports whether the
 * PopupMessage holds a message.
 */
using System;
using TMPro;
using UnityEngine;

namespace Deets
{
    public interface IDropdownFieldView : IFieldView<int>
    {
        string ValueString { get; set; }

        IDropdownFieldView Set(int value, params string[] options);

        /// <summary>
        /// A value that is not among the options gives index -1 from Array.IndexOf.
        /// </summary>
        public IDropdownFieldView Set(string value, params string[] options)
        {
            return Set(Array.IndexOf(options, value), options);
        }
    }

    public class DropdownFieldView : FieldView<int>, IDropdownFieldView
    {
        [field: SerializeField]
        public TMP_Dropdown DropdownField { get; private set; }

        [field: SerializeField]
        public PopupMessage Error { get; private set; }

        public string[] Options { get; private set; }

        public string ValueString
        {
            get
            {
                var value = Value;
                // Out-of-range indices, including -1 from an unmatched string, read as null
                // instead of throwing.
                if (value < 0 || value >= Options.Length)
                {
                    return null;
                }

                return Options[value];
            }
            set => DropdownField.value = Array.IndexOf(Options, value);
        }

        /// <summary>
        /// Before the dropdown is assigned this is 0. Otherwise the dropdown's current selection
        /// seeds the eventful value when it is first created.
        /// </summary>
        protected override int DefaultValue => DropdownField == null ? 0 : DropdownField.value;

        public override bool HasError => Error.HasMessage;

        protected override void Awake()
        {
            base.Awake();

            DropdownField.Bind(Eventful);
        }


        protected override void OnValueChangedFrom(int from)
        {
        }

        protected override void OnValueChangedTo(int to)
        {
        }

        public IDropdownFieldView Set(int value, params string[] options)
        {
            Options = options;

            DropdownField.ClearOptions();
            foreach (var option in options)
            {
                DropdownField.options.Add(new TMP_Dropdown.OptionData(option));
            }

            // The index is pushed with ForceSetValue rather than a plain assignment, because after
            // new options the same index can name a different option.
            Eventful.ForceSetValue(value);

            // Any earlier error message is cleared whenever a new set of options arrives.
            Error.Message = null;
            return this;
        }

        public IDropdownFieldView Set(string value, params string[] options)
        {
            return Set(Array.IndexOf(options, value), options);
        }
    }
}
