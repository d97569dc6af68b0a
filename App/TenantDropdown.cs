/*
 * Keeps a TMP dropdown in step with the tenant list and current tenant of ITenantSettings, and
 * writes the user's choice back. A change in either source only schedules a rebuild through
 * DelayCall.AddUnique. The rebuild detaches the change listener while it refills the options and
 * sets the index, so that setting the index does not write back.
 */
using Zenject;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

public class TenantDropdown : MonoBehaviour
{
	[Inject] public readonly ITenantSettings TenantSettings;
	[field: SerializeField] public TMP_Dropdown Dropdown { get; private set; }

	private void Awake()
	{
		TenantSettings.CurrentTenant.InvokeAndRegisterOnValueChanged(RefreshTenants);
		TenantSettings.Tenants.OnCollectionModified += RefreshTenants;

		RefreshTenants();
	}

	private void OnDestroy()
	{
		TenantSettings.CurrentTenant.OnValueChanged -= RefreshTenants;
		TenantSettings.Tenants.OnCollectionModified -= RefreshTenants;

		Dropdown.onValueChanged.RemoveListener(OnValueChanged);
	}

	private void RefreshTenants()
	{
		DelayCall.AddUnique(RefreshTenantsDelayed);
	}

	private void RefreshTenantsDelayed()
	{
		Dropdown.onValueChanged.RemoveListener(OnValueChanged);

		Dropdown.ClearOptions();

		// With no tenants the options stay empty and the listener stays detached.
		if (TenantSettings.Tenants.IsNullOrEmpty())
			return;

		Dropdown.SetOptions(TenantSettings.Tenants.ConvertAllToList(x => x.tenantName));
		int index = TenantSettings.Tenants.IndexOf(TenantSettings.CurrentTenant.Value);
		Dropdown.value = index;

		Dropdown.onValueChanged.AddListener(OnValueChanged);
	}

	private void OnValueChanged(int index)
	{
		// The index maps straight into Tenants because the options were built in list order.
		TenantSettings.CurrentTenant.Value = TenantSettings.Tenants[index];
	}
}
