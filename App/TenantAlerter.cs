/*
 * Shows alert popups for the tenant settings: server errors, tenant name conflicts, and the case
 * of having no current tenant. When the current tenant becomes the default value, the user is
 * asked to pick an existing tenant or, if there are none, to create one. Both forms also offer a
 * way back to the project login. The constructor subscribes to the three sources and Dispose
 * removes them.
 */
using System;

public class TenantAlerter : IDisposable
{
    public readonly ITenantSettings TenantSettings;

    public TenantAlerter(ITenantSettings tenantSettings)
    {
        TenantSettings = tenantSettings;
        TenantSettings.CurrentTenant.OnValueChanged += OnTenantChanged;
        TenantSettings.OnCreateTenantConflict += OnCreateTenantFailed;
        TenantSettings.OnServerError += OnServerError;
    }

    public void Dispose()
    {
        TenantSettings.CurrentTenant.OnValueChanged -= OnTenantChanged;
        TenantSettings.OnCreateTenantConflict -= OnCreateTenantFailed;
        TenantSettings.OnServerError -= OnServerError;
    }

    private void OnServerError()
    {
        var data = IPopupFactory<IUserInputView>.Create();
        data.Title = "Server Error";
        data.AddMultiLineTextField(string.Empty).Set("The server has encountered an error. Please try again later.");
        data.AddCancelButton("OK", null);
    }

    private void OnCreateTenantFailed(string tenantName)
    {
        var data = IPopupFactory<IUserInputView>.Create();
        data.Title = $"Failed to create tenant '{tenantName}'";
        data.AddMultiLineTextField(string.Empty).Set($"The name '{tenantName}' is already in use, please try again with a different name.");
        var currentTenant = TenantSettings.CurrentTenant.Value;
        // If the conflict happens while no tenant is current, the popup offers the create form
        // again instead of only an OK button.
        if (currentTenant.Equals(default(LorsaniaTenant)))
        {
            ShowNoTenantAlert(data);
        }
        else
        {
            data.AddCancelButton("OK", null);
        }
    }

    private void OnTenantChanged()
    {
        var tenant = TenantSettings.CurrentTenant.Value;
        // A default-valued tenant is treated as "no active tenant".
        if (tenant.Equals(default(LorsaniaTenant)))
        {
            ShowAlert();
        }
    }

    void ShowAlert()
    {
        var data = IPopupFactory<IUserInputView>.Create();

        data.Title = "No active tenant";

        if (TenantSettings.Tenants.Count > 0)
        {
            ShowExistingTenantAlert(data);
        }
        else
        {
            ShowNoTenantAlert(data);
        }
    }

    private void ShowExistingTenantAlert(IUserInputView userInput)
    {
        userInput.AddMultiLineTextField(string.Empty).Set("Please choose a tenant");
        var dropdown = userInput.AddDropdownField("Tenants");
        dropdown.Set(string.Empty, TenantSettings.Tenants.ConvertAllToArray((x) => x.tenantName));
        userInput.AddButton("Select Tenant", () =>
        {
            // A negative dropdown value means nothing is selected, so the button does nothing and
            // the popup stays open.
            if (dropdown.Value < 0)
            {
                return;
            }

            // The dropdown options are built from Tenants in the same order, so the selected index
            // maps straight back to a tenant.
            TenantSettings.CurrentTenant.Value = TenantSettings.Tenants[dropdown.Value];
            userInput.Hide();
        }, false, true, true);
        userInput.AddCancelButton("Return to Login", ReturnToLogin);
    }

    private void ShowNoTenantAlert(IUserInputView userInput)
    {
        userInput.AddMultiLineTextField(string.Empty).Set("Please create a tenant to continue");
        var input = userInput.AddInputField("Tenant Name");
        userInput.AddButton("Create Tenant", () =>
        {
            var tenantName = input.Text;
            // An empty name is ignored and the popup stays open.
            if (string.IsNullOrEmpty(tenantName))
            {
                return;
            }

            TenantSettings.CreateNewTenant(tenantName);
            userInput.Hide();
        }, false, true, true);
        userInput.AddCancelButton("Return to Login", ReturnToLogin);
    }

    private void ReturnToLogin()
    {
        // The project controller is resolved at click time rather than held as a field.
        Injector.Resolve<IProjectController>().ReturnToProjectLogin(false);
    }
}
