/*
 * Tooltip over a TMP input field that shows the field's text only when the text is too wide for
 * its box.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(TMP_InputField))]
public class LongTextHoverTooltip : HoverTooltip
{
	private TMP_InputField _inputField;
	
	public override string Text => _inputField.text;

	private void OnEnable()
	{
		if(_inputField == null)
		{
			_inputField = GetComponent<TMP_InputField>();
		}
	}

	public override void OnPointerEnter(PointerEventData eventData)
	{
		if (TryGetTextOverflowing())
		{
			base.OnPointerEnter(eventData);
		}
	}

	private bool TryGetTextOverflowing()
	{
		// True when the text's preferred width exceeds the width of its rect, meaning the text
		// overflows.
		return _inputField.textComponent.preferredWidth > _inputField.textComponent.rectTransform.rect.width;
	}
}
