/*
 * A view with hide-selected, hide-unselected and hide-all controls. It raises a bool event when
 * each is toggled and has setters that push each toggle's state and interactability back into the
 * view.
 */
using System;

public interface ISelectionVisibilityView
{
	event Action<bool> OnHideSelectedObjectsToggled;
	event Action<bool> OnHideUnselectedObjectsToggled;
	event Action<bool> OnHideAllObjectsToggled;

	void ActivateToggles(bool isHidden);
	void SetHideSelectedObjectsToggle(bool isHidden);
	void SetHideUnselectedObjectsToggle(bool isHidden);
	void SetHideSelectedToggleInteractable(bool isInteractable);
	void SetHideUnselectedToggleInteractable(bool isInteractable);
	void SetHideAllButtonInteractable(bool isInteractable);
}
