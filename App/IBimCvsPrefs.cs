using UnityEngine;

/// <summary>
/// Accessors for all global BIM CVS prefs. 
/// </summary>
public interface IBimCvsPrefs
{
    /// <summary>
    /// Shared editing and visualisation switches.
    /// </summary>
    EventfulValue<bool> IsEditing { get; }
    EventfulValue<bool> EnableVisualisation { get; }
    EventfulValue<bool> ToggleInteractable { get; }
}
