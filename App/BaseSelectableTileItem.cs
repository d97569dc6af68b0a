/*
 * Drives one tile in a list of selectable items: a panel button, an optional delete button, and a
 * label that an edit button makes editable. SetItem binds the label, icon and callbacks. The label
 * starts read-only in Start and goes back to read-only after each end of edit, so a rename can
 * only be typed between an edit click and the next end-edit.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BaseSelectableTileItem : MonoBehaviour, IBaseSelectableTileItem
{
    /// <summary>
    /// Fallback texture that SetIcon shows for a null icon; it has to be set through SetDefaultIcon
    /// before SetIcon for the fallback to appear.
    /// </summary>
    private Texture2D _defaultIcon;

    [field: Header("Buttons")]
    [field: SerializeField] public Button PanelButton { get; private set; }
    [field: SerializeField] public Button DeleteButton { get; private set; }
    [field: SerializeField] public Button EditButton { get; private set; }

    [field: Header("Input Label")]
    [field: SerializeField] public TMP_InputField InputLabel { get; private set; }

    [field: Header("Icon")]
    [field: SerializeField] public RawImage Icon { get; private set; }

    void Start()
    {
        InputLabel.readOnly = true;
        InputLabel.DisableInput();
    }

    public virtual void SetInteractable(bool interactable)
    {
        PanelButton.SetInteractable(interactable);
        DeleteButton.SetInteractable(interactable);
        InputLabel.SetInteractable(interactable);
        EditButton.SetInteractable(interactable);
    }

    public virtual void SetItem(string label, Texture2D icon, Action onClicked, Action onDelete, Action<string> onRename)
    {
        SetName(label);
        SetIcon(icon);
        PanelButton.onClick.SetListener(() => onClicked());

        // Passing null for onDelete or onRename hides the matching button, so a tile can be shown
        // without delete or rename.
        DeleteButton.gameObject.SetActive(onDelete != null);
        if (onDelete != null)
        {
            DeleteButton.onClick.SetListener(() => onDelete());
        }

        EditButton.gameObject.SetActive(onRename != null);
        if (onRename != null)
        {
            InputLabel.onEndEdit.SetListener(input =>
            {
                onRename(input);

                InputLabel.readOnly = true;
                InputLabel.DisableInput();
            });
            EditButton.onClick.SetListener(() =>
            {
                InputLabel.readOnly = false;
                InputLabel.EnableAndSelectInput();
            });
        }
    }

    public void SetName(string label)
    {
        InputLabel.SetTextWithoutNotify(label);
    }

    public void SetIcon(Texture2D icon)
    {
        // With no Icon image assigned, the call does nothing.
        if (Icon != null)
        {
            Icon.texture = icon == null ? _defaultIcon : icon;
        }
    }

    public void SetDefaultIcon(Texture2D icon)
    {
        _defaultIcon = icon;
    }
}
