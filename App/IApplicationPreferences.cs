using UnityEngine;

/// <summary>
/// A group of application preferences that other runtime objects might want to observe/access.  
/// </summary>
public interface IApplicationPreferences {
   /// <summary>
   /// Each pref is persisted locally and can be observed, so subscribers see changes without
   /// polling.
   /// </summary>
   public LocalPrefs.ILocalPref<float> MasterVolume { get; }
   public LocalPrefs.ILocalPref<bool> MasterMuted { get; }
   public LocalPrefs.ILocalPref<float> GUIScaling { get; }
   public LocalPrefs.ILocalPref<bool> DarkTheme { get; }
   public LocalPrefs.ILocalPref<bool> HideWindowLabels { get; }
   /// <summary>
   /// Unlike the others, this is an in-memory value and is not persisted as a local pref.
   /// </summary>
   EventfulValue<bool> OSKEnabled { get; }
}
