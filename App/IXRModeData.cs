/*
 * Observable XR toggle, toggled and active flags. It has Reset and DropXRMode calls, and events
 * for a reset toggle and a dropped transform.
 */
using System;
using UnityEngine.UI;

public interface IXRModeData
{
	event Action OnResetToggle;
	event Action<VbTransform> OnXRModeDropped;

	EventfulValue<XRModeToggle> XRToggle { get; }
	EventfulValue<bool> XRModeToggled { get; }
	EventfulValue<bool> XRModeActive { get; }

	void Reset();
	void DropXRMode(VbTransform transform);
}
