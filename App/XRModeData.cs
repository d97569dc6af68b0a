/*
 * Shared XR mode state: observable values for the toggle component, the toggled flag and the
 * active flag, plus events for toggle resets and scene drops.
 */
using System;

public class XRModeData : IXRModeData
{
    public event Action OnResetToggle;

    public event Action<VbTransform> OnXRModeDropped;

    public EventfulValue<XRModeToggle> XRToggle { get; } = new EventfulValue<XRModeToggle>();

    public EventfulValue<bool> XRModeToggled { get; } = new EventfulValue<bool>();

    public EventfulValue<bool> XRModeActive { get; } = new EventfulValue<bool>();

    public void Reset()
    {
        // Clears toggled before active, and only then raises OnResetToggle, so listeners read both
        // flags as false.
        XRModeToggled.SetValue(false);
        XRModeActive.SetValue(false);
        OnResetToggle?.Invoke();
    }

    public void DropXRMode(VbTransform transform)
    {
        OnXRModeDropped?.Invoke(transform);
    }
}
