/*
 * Holds the tenant list, the selected tenant and that tenant's user accesses. Tenants come from a
 * JSON file when offline, or from the API when online, and are then cached to that file. Startup
 * fills Tenants and restores the tenant whose id matches the persisted LastTenantId, or the
 * default value if none matches. Changing CurrentTenant stores its id, clears TenantUsers and,
 * when online with a real tenant, fetches its users again. Create, add, remove and delete do
 * nothing offline and report failures through OnServerError or OnCreateTenantConflict.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public class TenantSettings : ITenantSettings
{
	public readonly IOfflineMode OfflineMode;
	public readonly LorsaniaTenantsAPI API;
	/// <summary>
	/// Returns int.MinValue when no tenant is selected, the same value LastTenantId uses for none.
	/// </summary>
	public int TenantId
	{
		get
		{
			var tenant = CurrentTenant.Value;
			if (!tenant.Equals(default(LorsaniaTenant)))
				return CurrentTenant.Value.tenantId;
			return int.MinValue;
		}
	}

	/// <summary>
	/// Both events start with an empty delegate, so Invoke needs no null check.
	/// </summary>
	public event Action OnServerError = delegate { };
	public event Action<string> OnCreateTenantConflict = delegate { };
	/// <summary>
	/// Persisted under "TenantSettings.LastTenantId"; int.MinValue means no tenant.
	/// </summary>
	public LocalPrefs.Int LastTenantId { get; } = LocalPrefs.Int.Get(nameof(TenantSettings) + "." + nameof(LastTenantId), int.MinValue);

	private static readonly string TenantsFileName = Path.Join(LorsaniaFolders.AppDataFolder, "tenants.json");
	public EventfulValue<LorsaniaTenant> CurrentTenant { get; } = new EventfulValue<LorsaniaTenant>();
	public EventfulList<LorsaniaTenant> Tenants { get; } = new EventfulList<LorsaniaTenant>();
	public EventfulList<LorsaniaTenantUserAccess> TenantUsers { get; } = new EventfulList<LorsaniaTenantUserAccess>();

	public TenantSettings(IOfflineMode offlineMode, LorsaniaTenantsAPI api)
	{
		OfflineMode = offlineMode;
		API = api;
		CurrentTenant.OnValueChangedTo += OnTenantChanged;
	}

	public void Dispose()
	{
		CurrentTenant.OnValueChangedTo -= OnTenantChanged;
	}

	private async void OnTenantChanged(LorsaniaTenant newTenant)
	{
		bool tenantIsDefault = newTenant.Equals(default(LorsaniaTenant));

		if (tenantIsDefault)
		{
			LastTenantId.Value = int.MinValue;
			Debug.Log("Tenant set to default.");
		}
		else
		{
			LastTenantId.Value = newTenant.tenantId;
			Debug.Log($"Tenant changed to: {newTenant.tenantName} (ID: {newTenant.tenantId})");
		}

		// Clear the previous tenant users
		TenantUsers.Clear();

		// Early return if offline or the current tenant is default
		if (OfflineMode.Value || tenantIsDefault)
			return;

		var tenantUserAccess = await API.GetTenantUsers(CurrentTenant.Value);
		TenantUsers.SetContents(tenantUserAccess, false);
	}

	public async Task Startup()
	{
		// Load tenants from source (offline or online)
		var loadedTenants = await LoadTenants();
		Tenants.SetContents(loadedTenants, true);

		// When LastTenantId is int.MinValue or matches no loaded tenant, CurrentTenant becomes the
		// default value.
		CurrentTenant.ForceSetValue(Tenants.FindIndex(x => x.tenantId == LastTenantId.Value) >= 0 ? Tenants[Tenants.FindIndex(x => x.tenantId == LastTenantId.Value)] : default);
	}

	private async Task<List<LorsaniaTenant>> LoadTenants()
	{

		var tenants = OfflineMode.Value ? LoadTenantsFromDisk() : await LoadTenantsFromAPI();

		return tenants;
	}

	private List<LorsaniaTenant> LoadTenantsFromDisk()
	{
		var tenantsJson = FileUtilities.ReadAllText((LorsaniaPath)TenantsFileName);
		// A blank file gives an empty list, and malformed JSON is logged and also gives an empty
		// list.
		if (string.IsNullOrWhiteSpace(tenantsJson))
			return new List<LorsaniaTenant>();

		try
		{
			return JsonConvert.DeserializeObject<List<LorsaniaTenant>>(tenantsJson);
		}
		catch (Exception e)
		{
			Debug.LogException(e);
			return new List<LorsaniaTenant>();
		}
	}

	private void SaveTenantsToDisk(List<LorsaniaTenant> tenants)
	{
		// Deleting first means an empty or null list leaves no cached file rather than an outdated
		// one.
		FileUtilities.TryDeleteFile((LorsaniaPath)TenantsFileName);

		if (tenants.IsNullOrEmpty())
			return;

		var tenantsJson = JsonConvert.SerializeObject(tenants);
		FileUtilities.WriteAllText((LorsaniaPath)TenantsFileName, tenantsJson);
	}

	private async Task<List<LorsaniaTenant>> LoadTenantsFromAPI()
	{
		var tenants = await API.GetTenants();

		// The list is sorted by name before caching, so offline loads keep the same order.
		tenants.Sort((a, b) => NaturalComparer.Compare(a.tenantName, b.tenantName));

		SaveTenantsToDisk(tenants);

		return tenants;
	}

	public async void CreateNewTenant(string tenantName)
	{
		if (OfflineMode.Value)
			return;

		try
		{
			var newTenant = await API.CreateTenant(tenantName);
			Tenants.Add(newTenant);
			// Selecting the new tenant runs OnTenantChanged, which stores its id and loads its
			// users.
			CurrentTenant.Value = newTenant;
		}
		catch (ConflictException)
		{
			OnCreateTenantConflict.Invoke(tenantName);
		}
		catch (Exception)
		{
			OnServerError.Invoke();
		}
	}

	public async void AddUsers(List<string> emails)
	{
		if (OfflineMode.Value)
			return;

		try
		{
			var addedUsers = await API.AddUsers(CurrentTenant.Value, emails);
			foreach (var addedUser in addedUsers)
			{
				TenantUsers.Add(addedUser);
			}
		}
		catch
		{
			OnServerError.Invoke();
		}
	}

	public async void RemoveUser(LorsaniaTenantUserAccess userAccess)
	{
		if (OfflineMode.Value)
			return;

		try
		{
			var removedUsers = await API.RemoveUser(CurrentTenant.Value, userAccess);

			foreach (var removedUser in removedUsers)
			{
				TenantUsers.Remove(removedUser);
			}

			// The removed user needs to be removed from project users
			var projectDataController = Injector.Resolve<IProjectDataController>();
			foreach (var projectData in projectDataController.ProjectDatas)
			{
				var projectUsersData = new ProjectUsersData(projectData.EmailToUser.Values);
				var usersHasChanged = false;
				foreach (var removedUser in removedUsers)
				{
					if (projectUsersData.RemoveUser(removedUser.userName))
						usersHasChanged = true;
				}
				if (usersHasChanged)
					projectDataController.SetProjectUsers(projectData.guid, projectUsersData);
			}
		}
		catch
		{
			OnServerError.Invoke();
		}
	}


	public async void DeleteProject(string projectGuid, string projectName, Action onSuccess, Action onFailure)
	{
		if (OfflineMode.Value)
			return;

		try
		{
			await API.RemoveProjectFromTenant(CurrentTenant.Value, projectGuid, projectName, onSuccess, onFailure);
		}
		catch
		{
			// onFailure is also handed to the API call, and this path calls it again when that
			// call throws.
			onFailure?.Invoke();
			OnServerError.Invoke();
		}
	}

	public bool IsCreator(LorsaniaTenantUserAccess userAccess)
	{
		// The creator is matched by user name.
		return CurrentTenant.Value.tenantCreator == userAccess.userName;
	}
}

/// <summary>
/// Caught in CreateNewTenant to report a name conflict instead of a general server error.
/// </summary>
public class ConflictException : Exception
{
	public ConflictException()
	{
	}

	public ConflictException(string message) : base(message)
	{
	}

	public ConflictException(string message, Exception innerException) : base(message, innerException)
	{
	}

	protected ConflictException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
	{
	}
}
