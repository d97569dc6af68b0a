/*
 * Shows or hides itself from ShowView, binds four toggles to the snap settings, and makes the
 * Vertex, Edge and Angle toggles interactable only while Enabled is on.
 */
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class SnapSettingsView : MonoBehaviour
{
    [Inject] public readonly ISnapSettings SnapSettings;

    [field: SerializeField] public Toggle EnabledToggle { get; private set; }
    [field: SerializeField] public Toggle VertexToggle { get; private set; }
    [field: SerializeField] public Toggle EdgeToggle { get; private set; }
    [field: SerializeField] public Toggle AngleToggle { get; private set; }

    protected virtual void Awake()
    {
        // Applies the current value now and again on every change, so the object starts in the
        // state ShowView holds.
        SnapSettings.ShowView.InvokeAndRegisterOnValueChangedTo(gameObject.SetActive);

        EnabledToggle.Bind(SnapSettings.Enabled);
        VertexToggle.Bind(SnapSettings.Vertex);
        EdgeToggle.Bind(SnapSettings.Edge);
        AngleToggle.Bind(SnapSettings.Angle);

        SnapSettings.Enabled.InvokeAndRegisterOnValueChangedTo(SetModesInteractable);
    }

    /// <summary>
    /// Unsubscribes in OnDestroy rather than OnDisable, because ShowView itself deactivates this
    /// object and must still be able to reactivate it.
    /// </summary>
    protected virtual void OnDestroy()
    {
        SnapSettings.ShowView.OnValueChangedTo -= gameObject.SetActive;
        SnapSettings.Enabled.OnValueChangedTo -= SetModesInteractable;
    }

    private void SetModesInteractable(bool interactable)
    {
        VertexToggle.SetInteractable(interactable);
        EdgeToggle.SetInteractable(interactable);
        AngleToggle.SetInteractable(interactable);
    }
}
