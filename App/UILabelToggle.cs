/*
 * Binds a Toggle to the HideWindowLabels preference in Awake and unbinds it in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

public class UILabelToggle : MonoBehaviour
{
    #region Injects
    [Inject] public readonly IApplicationPreferences ApplicationPrefs;
    #endregion
    
    [field: SerializeField] public Toggle Toggle { get; private set; }
    protected virtual void Awake()
    {
        Toggle.Bind(ApplicationPrefs.HideWindowLabels);
    }

    protected virtual void OnDestroy()
    {
        Toggle.UnBind(ApplicationPrefs.HideWindowLabels);
    }
}
