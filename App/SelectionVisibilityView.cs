/*
 * Unity view holding the hide-selected and hide-unselected toggles and the hide-all button. It
 * raises an event whenever the user changes one of them. Awake starts every control as
 * non-interactable and hides the two toggles. A controller then drives their state through the
 * setters. The events start with empty handlers, so they can be raised without a null check.
 */
using Deets;
using System;
using UnityEngine;
using UnityEngine.UI;

public class SelectionVisibilityView : MonoBehaviour, ISelectionVisibilityView
{
    public event Action<bool> OnHideSelectedObjectsToggled = (a) => { };
    public event Action<bool> OnHideUnselectedObjectsToggled = (a) => { };
    public event Action<bool> OnHideAllObjectsToggled = (a) => { };

    /// <summary>
    /// The serialized references must be assigned in the inspector, because Awake uses them without
    /// checking.
    /// </summary>
    [field: SerializeField] public TBToggle HideSelectedObjectsToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle HideUnselectedObjectsToggle { get; private set; } = null;
    [field: SerializeField] public LabelledButton HideAllObjectsButton { get; private set; } = null;

    protected virtual void Awake()
    {
        SetHideSelectedToggleInteractable(false);
        SetHideUnselectedToggleInteractable(false);
        SetHideAllButtonInteractable(false);

        ActivateToggles(false);

        HideSelectedObjectsToggle.onValueChanged.AddListener((bool isOn) =>
        {
            OnHideSelectedObjectsToggled(isOn);
        });
        HideUnselectedObjectsToggle.onValueChanged.AddListener((bool isOn) =>
        {
            OnHideUnselectedObjectsToggled(isOn);
        });
        // The button always raises OnHideAllObjectsToggled with false; it carries no toggle state.
        HideAllObjectsButton.OnClick += () =>
        {
            OnHideAllObjectsToggled(false);
        };
    }

    /// <summary>
    /// Despite the parameter name, passing true makes both toggles visible and false hides them.
    /// </summary>
    public void ActivateToggles(bool isHidden)
    {
        HideSelectedObjectsToggle.gameObject.SetActive(isHidden);
        HideUnselectedObjectsToggle.gameObject.SetActive(isHidden);
    }

    /// <summary>
    /// SetIsOnWithoutNotify updates the toggle without firing onValueChanged, so state pushed in
    /// from code does not come back as a user event.
    /// </summary>
    public void SetHideSelectedObjectsToggle(bool isHidden)
    {
        HideSelectedObjectsToggle.SetIsOnWithoutNotify(isHidden);
    }

    public void SetHideUnselectedObjectsToggle(bool isHidden)
    {
        HideUnselectedObjectsToggle.SetIsOnWithoutNotify(isHidden);
    }

    public void SetHideSelectedToggleInteractable(bool isInteractable)
    {
        HideSelectedObjectsToggle.SetInteractable(isInteractable);
    }

    public void SetHideUnselectedToggleInteractable(bool isInteractable)
    {
        HideUnselectedObjectsToggle.SetInteractable(isInteractable);
    }

    public void SetHideAllButtonInteractable(bool isInteractable)
    {
        HideAllObjectsButton.IsInteractable = isInteractable;
    }
}
