/*
 * Raises a PDS filter button click and refreshes that toggle's display state.
 */
using System;

public interface ITaskFilterSettingsView
{
    event Action OnPDSFilterButtonClicked;

    void UpdatePDSFilterToggleDisplayState();
}
