/*
 * Shows or hides LabelParent from the HideWindowLabels preference, following its changes, with the
 * first application deferred through DelayCall.AddUnique rather than run inside Awake.
 */
using UnityEngine;

public class LabelEnable : MonoBehaviour
{
    #region Injects
    [Inject] public readonly IApplicationPreferences ApplicationPrefs;
    #endregion
    
    #region Backing fields
    [field: SerializeField] public GameObject LabelParent { get; private set; }
    #endregion

    protected virtual void Awake()
    {
        ApplicationPrefs.HideWindowLabels.OnValueChanged += HideLabels;
        DelayCall.AddUnique(HideLabels);
    }

    protected virtual void OnDestroy()
    {
        ApplicationPrefs.HideWindowLabels.OnValueChanged -= HideLabels;
    }

    private void HideLabels()
    {
        // LabelParent is optional; when it is unset the handler does nothing.
        if (LabelParent != null)
        {
            LabelParent.SetActive(!ApplicationPrefs.HideWindowLabels.Value);
        }
    }
}
