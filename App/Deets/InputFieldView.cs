/*
 * Links a TextMeshPro input field to an InputFieldData model. OnValueChangedTo binds the new
 * model's text, colour override, placeholder, content type and error to the field, then applies
 * its multiline flag. OnValueChangedFrom removes the same links from the old model. The properties
 * read and write the TMP component directly, and DefaultValue builds a model from the field's
 * current state.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Deets
{
	public class InputFieldView : FieldView<InputFieldData>, IInputFieldView
	{
		[field: SerializeField] public TMP_InputField InputField { get; private set; }
		[field: SerializeField] public PopupMessage Error { get; private set; }
		[field: SerializeField] public LayoutElement Layout { get; private set; }
		/// <summary>
		/// A value of -1 means the layout's original minimum height has not been captured yet.
		/// </summary>
		private float _minHeight = -1f;
		[field: Header("Styled Elements")]
		[field: SerializeField] public StyledElement TextElement { get; private set; }
		[field: SerializeField] public StyledElement PanelElement { get; private set; }

		public string Text
		{
			get => InputField.text;
			set => InputField.text = value;
		}

		public string Placeholder
		{
			get => ((TMP_Text)InputField.placeholder).text;
			set => ((TMP_Text)InputField.placeholder).text = value;
		}

		public void SetPlaceholder(string placeholder) => Placeholder = placeholder;
		
		public TMP_InputField.ContentType ContentType
		{
			get => InputField.contentType;
			set => InputField.contentType = value;
		}

		public void SetContentType(TMP_InputField.ContentType contentType) => ContentType = contentType;

		public override bool HasError => Error.HasMessage;
		public void SetError(string error) => Error.Message = error;

		public override bool FieldIsInteractable
		{
			set
			{
				base.FieldIsInteractable = value;
				InputField.SetInteractable(base.FieldIsInteractable);
			}
		}

		public void SetMultiline(bool isMultiline)
		{
			InputField.lineType = isMultiline ? TMP_InputField.LineType.MultiLineNewline : TMP_InputField.LineType.SingleLine;
			if (Layout)
			{
				// The original height is stored only on the first call, so repeated toggles don't
				// compound. For example, a minimum of 30 becomes 90 when multiline and goes back
				// to 30 when single-line.
				if (_minHeight < 0f)
				{
					_minHeight = Layout.minHeight;
				}

				Layout.minHeight = isMultiline ? _minHeight * 3f : _minHeight;
			}
		}

		private void SetColorOverride(ElevationColors elevationColor)
		{
			// If either styled element is unassigned, neither colour changes.
			if (PanelElement == null || TextElement == null)
			{
				return;
			}
			
			PanelElement.ColorConfig.InteractableColour = elevationColor;
			// Accent, bad and good panel colours get light text. Every other panel colour gets the
			// contrast colour.
			switch (elevationColor)
			{
				case ElevationColors.AccentColour:
				case ElevationColors.BadColour:
				case ElevationColors.GoodColour:
					TextElement.ColorConfig.InteractableColour = ElevationColors.UIElementLight;
					break;
				default:
					TextElement.ColorConfig.InteractableColour = ElevationColors.ContrastColour;
					break;
			}
			PanelElement.UpdateColor();
			TextElement.UpdateColor();
		}
		
		/// <summary>
		/// Without an InputField there is no default. Otherwise the default snapshots the current
		/// text, placeholder, content type and error message.
		/// </summary>
		protected override InputFieldData DefaultValue => InputField == null
			? null
			: new InputFieldData(Text, Placeholder, ContentType, Error.Message, false, true, false);

		protected override void OnValueChangedFrom(InputFieldData from)
		{
			if (from == null)
			{
				return;
			}

			// The setter and value passed here match the ones given to Bind when this model was
			// attached.
			InputField.UnBind(from.SetText, from.Text);
			from.ColourOverride.UnBindTo(SetColorOverride);
			from.Placeholder.UnBindTo(SetPlaceholder);
			from.ContentType.UnBindTo(SetContentType);
			from.Error.UnBindTo(SetError);
		}

		protected override void OnValueChangedTo(InputFieldData to)
		{
			if (to == null)
			{
				return;
			}

			InputField.Bind(to.SetText, to.Text, to.UseOnEndEdit);
			to.ColourOverride.BindTo(SetColorOverride);
			to.Placeholder.BindTo(SetPlaceholder);
			to.ContentType.BindTo(SetContentType);
			to.Error.BindTo(SetError);
			
			// Multiline is applied once at binding time and is not tracked for later changes.
			SetMultiline(to.IsMultiline);
		}
	}
}
