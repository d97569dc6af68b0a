/*
 * Lets the user type email addresses and add them as tenant users, from either the button or the
 * field's submit. Both controls are subject to the tenant feature rule.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Lorsania.Builder;

public class TenantAddUserInput : MonoBehaviour
{
    [field: SerializeField] public TMP_InputField AddUserInput { get; private set; }
    [field: SerializeField] public Button AddUserButton { get; private set; }

    [Inject] readonly ITenantSettings TenantSettings;

    private Feature Feature => Features.Tenant;

    protected virtual void Awake()
    {
        AddUserButton.onClick.AddListener(() => TrySubmitUsers());
        AddUserInput.onSubmit.AddListener((string text) => TrySubmitUsers());
        EnforceFeature();
    }

    private void EnforceFeature()
    {
        FeatureEnforcer.Enforce(Feature, AddUserButton);
        FeatureEnforcer.Enforce(Feature, AddUserInput);
    }

    /// <summary>
    /// Extracts the valid addresses from the field text. If none are found, it returns false and
    /// leaves the text as it is. Otherwise it passes them to the tenant settings, clears the field
    /// and returns true.
    /// </summary>
    public bool TrySubmitUsers()
    {
        List<string> emails = UserEmails.GetValidEmailAddresses(AddUserInput.text);
        if (emails.IsNullOrEmpty()) return false;
        TenantSettings.AddUsers(emails);
        AddUserInput.text = "";
        return true;
    }
}
