/*
 * Connects a unit-aware input field to an InputMetresData model. Binding wires the field to the
 * model's metres value and routes the placeholder and error values into their setters. Unbinding
 * removes those links from the previous model. Metres reads and writes the field's value in
 * metres, and the placeholder is reached through the field's inner TMP input.
 */
using UnityEngine;

namespace Deets
{
	public class InputMetresFieldView : FieldView<InputMetresData>
	{
		[field: SerializeField] public LocalisationUnits.Units_InputField InputField { get; private set; }
		[field: SerializeField] public PopupMessage Error { get; private set; }
		
		public double Metres
		{
			get => InputField.metres;
			set => InputField.metres = value;
		}
		
		public string Placeholder
		{
			get => ((TMPro.TMP_Text)InputField.Input.placeholder).text;
			set => ((TMPro.TMP_Text)InputField.Input.placeholder).text = value;
		}

		public void SetPlaceholder(string placeholder) => Placeholder = placeholder;

		public override bool HasError => Error.HasMessage;
		public void SetError(string error) => Error.Message = error; 

		public override bool FieldIsInteractable
		{
			set
			{
				base.FieldIsInteractable = value;
				InputField.Input.SetInteractable(base.FieldIsInteractable);
			}
		}
		
		/// <summary>
		/// The default model snapshots the field's current metres, placeholder and error message.
		/// It is null when no field is assigned.
		/// </summary>
		protected override InputMetresData DefaultValue => InputField == null
			? null
			: new InputMetresData(Metres, Placeholder, Error.Message);

		protected override void OnValueChangedFrom(InputMetresData from)
		{
			if (from == null)
			{
				return;
			}

			InputField.UnBind(from.Metres);
			from.Placeholder.UnBindTo(SetPlaceholder);
			from.Error.UnBindTo(SetError);
		}

		protected override void OnValueChangedTo(InputMetresData to)
		{
			if (to == null)
			{
				return;
			}

			InputField.Bind(to.Metres, false);
			to.Placeholder.BindTo(SetPlaceholder);
			to.Error.BindTo(SetError);
		}
	}
}
