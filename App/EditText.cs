/*
 * Wraps a TextMeshPro input field used as an editable label. It sets text without raising change
 * events, toggles whether the label can be edited, and passes the final text to an end-edit
 * callback.
 */
using System;
using TMPro;
using UnityEngine;

public class EditText : MonoBehaviour
{
    [field: SerializeField] public TMP_InputField InputLabel { get; private set; }

    TMP_SelectionCaret _caret;

    void Start()
    {
        // The caret child's raycastTarget is turned off at start and again after each edit, so the
        // caret does not catch pointer events over the label.
        _caret = InputLabel.GetComponentInChildren<TMP_SelectionCaret>();
        SetCaretEnabled(false);
    }

    private void SetCaretEnabled(bool enabled)
    {
        if (_caret != null)
            _caret.raycastTarget = enabled;
    }

    public void SetIsEditable(bool editable)
    {
        InputLabel.interactable = editable;
    }

    public void DeactivateInputField()
    {
        InputLabel.DeactivateInputField();
    }

    public void SetTextColor(Color color)
    {
        InputLabel.textComponent.color = color;
    }

    public void SetValue(string label)
    {
        InputLabel.SetTextWithoutNotify(label);
    }

    public void SetCallback(Action<string> onRename)
    {
        InputLabel.onEndEdit.SetListener(input =>
        {
            SetCaretEnabled(false);

            onRename(input);
        });
    }
}
