/*
 * Tenant records, per-tenant user access records, and the contract for creating tenants, adding
 * and removing users and deleting projects, with the current tenant and the lists held as eventful
 * values and server errors or creation conflicts reported through events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using static LocalPrefs;

public struct LorsaniaTenant
{
    public int tenantId;
    public string tenantName;
    public string tenantCreator;
}

/// <summary>
/// One user's access to a tenant, linked to a LorsaniaTenant through the matching tenantId.
/// </summary>
public struct LorsaniaTenantUserAccess
{
    public int tenantId;
    public string userName;
    public string accessCreator;
}

public interface ITenantSettings : ICurrentTenantIdProvider
{
    event Action OnServerError;
    event Action<string> OnCreateTenantConflict;

    EventfulValue<LorsaniaTenant> CurrentTenant { get; }

    EventfulList<LorsaniaTenant> Tenants { get; }
    EventfulList<LorsaniaTenantUserAccess> TenantUsers { get; }

    void CreateNewTenant(string tenantName);
    /// <summary>
    /// Adds users by email address.
    /// </summary>
    void AddUsers(List<string> emails);
    void RemoveUser(LorsaniaTenantUserAccess userAccess);

    /// <summary>
    /// Returns nothing, so success or failure comes back only through the two callbacks.
    /// </summary>
    void DeleteProject(string projectGuid, string projectName, Action onSuccess, Action onFailure);
    bool IsCreator(LorsaniaTenantUserAccess userAccess);
    /// <summary>
    /// Must finish before the tenant lists and CurrentTenant are used.
    /// </summary>
    Task Startup();
}
