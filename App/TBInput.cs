/*
 * Text input that asks the on-screen keyboard controller to open when selected and can show an
 * error image with a message.
 */
using Deets;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;

public class TBInput : TMP_InputField, ITBInput
{
    [Header("Error")]
    [SerializeField, HideInInspector] GameObject _errorImage;
    [SerializeField, HideInInspector] TMP_Text _errorMessage;

    [Inject] public readonly IOSKController OSKController;
    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        // Without an injected controller, selection only logs a message.
        if (OSKController != null)
        {
            OSKController.TryOpenOSK();
        }
        else { Debug.Log("OSKController is missing"); }
    }

    public void EnableError(bool isEnabled)
    {
        _errorImage.SetActive(isEnabled);
        // Turning the error off also clears its message text.
        if (!isEnabled)
        {
            SetErrorMessage(string.Empty);
        }
    }

    public void SetErrorMessage(string message)
    {
        if (_errorMessage != null)
        {
            _errorMessage.text = message;
        }
    }
}
