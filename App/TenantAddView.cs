/*
 * Popup form for naming and creating a new tenant. Empty names are rejected by the field's
 * validator, and the button is subject to the tenant feature rule.
 */
using UnityEngine;
using UnityEngine.UI;
using WinDocky;

public class TenantAddView : MonoBehaviour
{
    [Inject] readonly ITenantSettings TenantSettings;

    [field: SerializeField] public ValidatedInputField TenantNameInput { get; private set; }
    [field: SerializeField] public Button AddTenantButton { get; private set; }
    [field: SerializeField] public PopupContent PopupContent { get; private set; }

    private Feature Feature => Features.Tenant;

    void Awake()
    {
        TenantNameInput.Validate += (name) => !string.IsNullOrEmpty(name);
        AddTenantButton.onClick.AddListener(SubmitTenantName);

        FeatureEnforcer.Enforce(Feature, AddTenantButton);
    }

    private void OnDestroy()
    {
        AddTenantButton.onClick.RemoveListener(SubmitTenantName);
    }

    private void SubmitTenantName()
    {
        // Nothing happens while the field reports a validation error. On success the tenant is
        // created and the popup window closes.
        if (!TenantNameInput.HasError)
        {
            TenantSettings.CreateNewTenant(TenantNameInput.text);
            PopupContent.Window.Close();
        }
    }
}
