/*
 * Implements ITaskFilterSettingsView with no behaviour: event subscriptions are discarded and the
 * update call does nothing.
 */
using System;
using UnityEngine;
using Zenject;

public class StreamTimelineSettingsView : MonoBehaviour, ITaskFilterSettingsView
{
    event Action ITaskFilterSettingsView.OnPDSFilterButtonClicked
    {
        add {}
        remove {}
    }

    void ITaskFilterSettingsView.UpdatePDSFilterToggleDisplayState() {}
}
