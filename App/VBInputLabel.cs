using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;


/// <summary>
/// Input field that acts like a label until selected: clicks raise events and only a selected field
/// edits text.
/// </summary>
public class VBInputLabel : TMP_InputField
{
    public event Action OnClicked = () => { };
    public event Action OnDoubleClicked = () => { };

    public bool IsSelected => EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject;


    public override void OnPointerClick(PointerEventData eventData)
    {
        // Once selected the field behaves as a normal input field.
        if (IsSelected) {
            base.OnPointerClick(eventData);
        } else if (eventData.button == PointerEventData.InputButton.Left) {
            // Only left clicks count; a clickCount of exactly 2 is a double click, and 3 or more
            // count as single clicks.
            if (eventData.clickCount == 2) {
                OnDoubleClicked.Invoke();
            } else {
                OnClicked.Invoke();
            }
        }
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        // Skipping the base press keeps an unselected label from starting to edit on a plain
        // click.
        if (IsSelected) {
            base.OnPointerDown(eventData);
        }
    }

    public override void OnBeginDrag(PointerEventData eventData)
    {
        if (IsSelected) {
            // Don't want to scroll when we're selected, so we redirect it to the press position.
            eventData.position = eventData.pressPosition;
            base.OnBeginDrag(eventData);
        } else {
            // Ignore right click dragging
            if (eventData.button != PointerEventData.InputButton.Left) {
                return;
            }

            // Move our caret to the correct position
            ActivateInputField();
            // Runs LateUpdate now so the caret is placed before the faked press below.
            LateUpdate();

            // Pretend we got a pointer down event, right before the drag event.
            base.OnPointerDown(eventData);
            base.OnBeginDrag(eventData);
        }
    }
}
