/*
 * Picks the light or dark ThemeData from the DarkTheme preference and applies it. The colour sheet
 * becomes CurrentColourSheet and OnSheetChanged is raised. The TextMesh Pro style sheet becomes
 * TMP's global default, and every TextMeshProUGUI found is re-meshed. The theme is applied in the
 * constructor and on each preference change. Dispose unsubscribes and restores the default style
 * sheet captured at construction.
 */
using System;
using TMPro;
using UnityEngine;

public class ThemeController : IThemeController, IDisposable
{
    #region Injects
    private readonly IApplicationPreferences ApplicationPrefs;
    #endregion
    
    private readonly TMP_StyleSheet _defaultStyleSheet;
    
    #region Backing fields
    [field: SerializeField] public ThemeData LightTheme { get; private set; }
    [field: SerializeField] public ThemeData DarkTheme { get; private set; }
    public TBColourSheet CurrentColourSheet { get; private set; }
    #endregion

    public ThemeController(IAssetReferencesPC assetReferences, IApplicationPreferences applicationPrefs)
    {
        ApplicationPrefs = applicationPrefs;
        
        LightTheme = assetReferences.LightTheme;
        DarkTheme = assetReferences.DarkTheme;
        _defaultStyleSheet = TMP_Settings.defaultStyleSheet;
        
        ApplicationPrefs.DarkTheme.OnValueChanged += SetTheme;
        SetTheme();
    }

    public void Dispose()
    {
        ApplicationPrefs.DarkTheme.OnValueChanged -= SetTheme;
        TMP_Settings.defaultStyleSheet = _defaultStyleSheet;
    }
    
    /// <summary>
    /// Starts with an empty handler, so raising it needs no null check when nothing has subscribed.
    /// </summary>
    public event Action OnSheetChanged = () => { };
    private void SetTheme()
    {
        SetTheme(ApplicationPrefs.DarkTheme.Value ? DarkTheme : LightTheme);
    }

    public void SetTheme(ThemeData theme)
    {
        // Colours go first, so OnSheetChanged handlers run before the text styles switch.
        SetColourStyleSheet(theme.Colours);
        SetTextStyleSheet(theme.Styles);
    }

    public void SetColourStyleSheet(TBColourSheet colourSheet)
    {
        CurrentColourSheet = colourSheet;
        OnSheetChanged();
    }
    
    // Takes in scriptable object of all current style sheets
    public void SetTextStyleSheet(TMP_StyleSheet styleSheet)
    {
        // FindObjectsOfType returns only active objects, so text that is inactive now is not
        // re-meshed here.
        TMP_Settings.defaultStyleSheet = styleSheet;
        TMP_Settings.defaultStyleSheet.RefreshStyles();
        
        // Foreach TMP in world
        foreach (TextMeshProUGUI tmp in GameObject.FindObjectsOfType<TextMeshProUGUI>())
        {
            // Update the TMP to take on new style
            tmp.ForceMeshUpdate();
        }
    }
}

[Serializable]
public class ThemeData
{
    [field: SerializeField] public TBColourSheet Colours { get; private set; }
    [field: SerializeField] public TMP_StyleSheet Styles { get; private set; }
}
