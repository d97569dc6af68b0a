/*
 * Shows the border image while editing is on and hides it otherwise, following the injected prefs.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class ModeVisualisationView : MonoBehaviour
{
    [field: SerializeField]
    public Image BorderImage { get; private set; }

    [Inject] private readonly IBimCvsPrefs _cvsPrefs;

    private void Awake()
    {
        _cvsPrefs.IsEditing.InvokeAndRegisterOnValueChangedTo(OnEditModeEnabled);
    }

    private void OnDestroy()
    {
        // Unsubscribes so the handler no longer runs on this destroyed object.
        _cvsPrefs.IsEditing.OnValueChangedTo -= OnEditModeEnabled;
    }

    private void OnEditModeEnabled(bool isEditing)
    {
        BorderImage.gameObject.SetActive(isEditing);
    }
}
