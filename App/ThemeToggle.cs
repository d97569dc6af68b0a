/*
 * Binds a Toggle to the DarkTheme preference through the Bind extension and refreshes the toggle's
 * colours whenever the preference changes; OnDestroy undoes both the binding and the subscription.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThemeToggle : MonoBehaviour
{
    #region Injects
    [Inject] public readonly IApplicationPreferences ApplicationPrefs;
    #endregion

    #region Backing fields
    [field: SerializeField] public Toggle Toggle { get; private set; } 
    #endregion

    protected virtual void Awake()
    {
        Toggle.Bind(ApplicationPrefs.DarkTheme);
        ApplicationPrefs.DarkTheme.OnValueChanged += RefreshToggleStyle;
    }

    protected virtual void OnDestroy()
    {
        Toggle.UnBind(ApplicationPrefs.DarkTheme);
        ApplicationPrefs.DarkTheme.OnValueChanged -= RefreshToggleStyle;
    }

    private void RefreshToggleStyle()
    {
        Toggle.UpdateColours();
    }
}
