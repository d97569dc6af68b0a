/*
 * Popup contract: callers reach the root GameObject and PopupContent, and Hide destroys the
 * GameObject unless it is already null or destroyed.
 */
using UnityEngine;
using WinDocky;

public interface IPopup
{
	GameObject gameObject { get; }

	PopupContent PopupContent { get; }

	public void Hide()
	{
		if (!this.IsNullOrDestroyed(true))
		{
			gameObject.Destroy();
		}
	}
}
