/*
 * Text input whose clear button is shown only while there is text; clearing empties the field and
 * sends the end-edit event so listeners see the change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class TBInputClearable : TMP_InputField
{
    [Header("Clear Button")]
    [SerializeField, HideInInspector] Button _clearButton;

    [Inject] public readonly IOSKController OSKController;

    protected override void Awake()
    {
        base.Awake();
        // With no clear button assigned, no listener is added.
        if (_clearButton != null)
        {        
            _clearButton.onClick.AddListener(ClearText);
            onValueChanged.AddListener(text =>
            {
                _clearButton.gameObject.SetActive(!string.IsNullOrEmpty(text));
            });
            // Sets the starting visibility from any text already present.
            _clearButton.gameObject.SetActive(!string.IsNullOrEmpty(text));
        }
    }

    public override void OnSelect(BaseEventData eventData)
    {
        base.OnSelect(eventData);
        OSKController.TryOpenOSK();
    }

    void ClearText()
    {
        text = null; // Note: Set via the property, not the backing field or it won't update the UI
        SendOnEndEdit();
    }
}
