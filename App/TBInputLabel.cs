using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// An input field that behaves as a clickable label until it becomes the selected object, then
/// edits like a normal field.
/// </summary>
public class TBInputLabel : TMP_InputField
{
    public event Action OnClicked = delegate { };
    public event Action OnDoubleClicked = delegate { };
    public event Action<bool> OnTextOverFlowHoverSet = delegate { };

    public bool IgnoreDoubleClick;

    public bool IsSelected => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;

    public override void OnPointerClick(PointerEventData eventData)
    {
        // If we are selected, run both press and click logic, as this area outside of the text is considered part of the input field, and will deactivate it without us overriding this
        if (IsSelected)
        {
            base.OnPointerClick(eventData);
        }
        // If the input field is not selected, we will not run logic on it, but we will run our click or double click logic 
        else
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // A double click still raises OnClicked on its first click, since clickCount is 1
                // then.
                if (!IgnoreDoubleClick && eventData.clickCount == 2)
                {
                    OnDoubleClicked();
                }
                else
                {
                    OnClicked();
                }
            }
        }
    }

    /// <summary>
    /// Skipping the base press when unselected keeps the field from activating on a single click.
    /// </summary>
    public override void OnPointerDown(PointerEventData eventData)
    {
        // As we have overriden the base class OnPointerClick method, It will not run logic on the input field. 
        // But here we can allow the logic to run when we are selected. This will allow inputing text into it.
        if (IsSelected)
        {
            base.OnPointerDown(eventData);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        //Same reasoning as before. When selected, run base events (text selection by dragging). When not selected, run click logic. 
        if (IsSelected)
        {
            // Modify the drag event's position to be at the start of the drag. The base begin drag forces text to be selected from the 0 position.
            eventData.position = eventData.pressPosition;

            base.OnBeginDrag(eventData);
        }
        else
        {
            // Only run whem we have a left click. Other buttons should not trigger actions.
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }

            // The base OnBeginDrag method forces the text to be selected from the 0 position.
            // To prevent this we run a left click instead, which will selected from where we have dragged.

            // Activate this input field. Needed to use OnPointerDown
            ActivateInputField();

            // Run the late update now so the activation is applied. Needed to use the OnBeginDrag method.
            base.LateUpdate();

            // Run the left click method 
            base.OnPointerDown(eventData);

            // Finally select the text from where we started dragging.   
            base.OnBeginDrag(eventData);
        }
    }

    public override void OnDeselect(BaseEventData eventData)
    {
        base.OnDeselect(eventData);
        // Scrolled text and the caret stay offset after editing; this puts them back at the start
        // for label display.
        ResetTextPosition();
    }

    private void ResetTextPosition()
    {
        textComponent.rectTransform.anchoredPosition = Vector2.zero;
        TMP_SelectionCaret caret = GetComponentInChildren<TMP_SelectionCaret>();
        if (caret != null && caret.TryGetComponent(out RectTransform rt))
        {
            rt.anchoredPosition = Vector2.zero;
            // The caret is one unit wide and as tall as the text area.
            rt.sizeDelta = new Vector2(1, textComponent.rectTransform.rect.height);
        }
    }
}
