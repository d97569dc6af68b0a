/*
 * Shows connection messages in a text element. Awake hides both panels and then subscribes to
 * Error and Failure so changes update the text. Disabling clears both values, and destroying
 * removes the subscriptions.
 */
using UnityEngine;

public class ConnectionErrorView : MonoBehaviour
{
    [field: SerializeField] public TMPro.TMP_Text Text { get; private set; }
    [field: SerializeField] public GameObject ShowOnError { get; private set; }
    [field: SerializeField] public GameObject ShowOnFailure { get; private set; }

    [Inject] public readonly IConnectionError ConnectionError;

    protected virtual void Awake()
    {
        if (ShowOnError != null) ShowOnError.SetActive(false);
        if (ShowOnFailure != null) ShowOnFailure.SetActive(false);

        // Subscribing after the panels are hidden means a panel is shown only when a non-blank
        // message arrives.
        ConnectionError.Error.InvokeAndRegisterOnValueChangedTo(SetError);
        ConnectionError.Failure.InvokeAndRegisterOnValueChangedTo(SetFailure);
    }

    protected virtual void OnDestroy()
    {
        ConnectionError.Error.OnValueChangedTo -= SetError;
        ConnectionError.Failure.OnValueChangedTo -= SetFailure;
    }

    protected virtual void OnDisable()
    {
        // Resetting to default (null for string) stops a later enable from starting with a stale
        // message; if this raises the handlers, they return early on null and leave the text and
        // panels unchanged.
        ConnectionError.Error.Value = default;
        ConnectionError.Failure.Value = default;
    }

    private void SetError(string error)
    {
        // Blank or whitespace messages are ignored, so clearing a value never overwrites the shown
        // text.
        if (string.IsNullOrWhiteSpace(error)) return;
        Text.text = $"Connection Error\n{error}\nRetrying ...";
        if (ShowOnError != null) ShowOnError.SetActive(true);
    }

    private void SetFailure(string error)
    {
        if (string.IsNullOrWhiteSpace(error)) return;
        Text.text = $"Connection Failed\n{error}\nPlease close the Application and try again later";
        // A failure turns on the error panel as well as the failure panel.
        if (ShowOnError != null) ShowOnError.SetActive(true);
        if (ShowOnFailure != null) ShowOnFailure.SetActive(true);
    }
}
