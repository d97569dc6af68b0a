/*
 * Client for a tenants web service that lists and creates tenants, lists, adds and removes tenant
 * users, and removes projects from a tenant. Each call builds a UnityWebRequest, authenticates it
 * through MainToken in bearer format, awaits it and deserializes the JSON reply. Read calls log
 * failures and return an empty list. Changing calls log and then throw.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine.Networking;

public class LorsaniaTenantsAPI
{
    public readonly IMainToken MainToken;

    public LorsaniaTenantsAPI(IMainToken mainToken)
    {
        MainToken = mainToken;
    }

    private static void LogRequestError(UnityWebRequest request)
    {
        // Reads downloadHandler.text, so any request passed here needs a download handler.
        Log.Error($"{request.result}, {request.error}, {request.downloadHandler.text}");
    }

    public async Task<List<LorsaniaTenant>> GetTenants()
    {
        using UnityWebRequest request = UnityWebRequest.Get(LorsaniaCloud.TenantsAPI.Tenants);
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            // A failed request yields the same empty list as an account with no tenants.
            return new List<LorsaniaTenant>();
        }

        List<LorsaniaTenant>? result = JsonConvert.DeserializeObject<List<LorsaniaTenant>>(request.downloadHandler.text);
        return result;
    }

    public async Task<LorsaniaTenant> CreateTenant(string name)
    {
        var bodyData = new Dictionary<string, string>
        {
            { "TenantName" , name }
        };

        // Sends a body of the form {"TenantName": name}.
        var bodyJson = JsonConvert.SerializeObject(bodyData);

        using UnityWebRequest request = UnityWebRequest.Post(LorsaniaCloud.TenantsAPI.Tenants, bodyJson, "application/json");
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            
            // HTTP 409 maps to ConflictException; every other failure throws a plain Exception
            // after logging.
            if (request.responseCode == 409)
                throw new ConflictException();
            
            throw new Exception();
        }

        return JsonConvert.DeserializeObject<LorsaniaTenant>(request.downloadHandler.text)!;
    }

    public async Task<List<LorsaniaTenantUserAccess>> GetTenantUsers(LorsaniaTenant tenant)
    {
        var tenantsAPI = LorsaniaCloud.TenantsAPI;
        
        using UnityWebRequest request = UnityWebRequest.Get(tenantsAPI.TenantUsers(tenant.tenantId));
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            return new List<LorsaniaTenantUserAccess>();
        }

        List<LorsaniaTenantUserAccess>? result = JsonConvert.DeserializeObject<List<LorsaniaTenantUserAccess>>(request.downloadHandler.text);
        return result;
    }

    public async Task<List<LorsaniaTenantUserAccess>> AddUsers(LorsaniaTenant tenant, List<string> emails)
    {
        var bodyData = new Dictionary<string, object>
        {
            { "TenantUsers" , emails }
        };

        // Serializes the email list as a JSON array under TenantUsers, as {"TenantUsers":[...]},
        // and the reply is deserialized as a list of user accesses.
        var bodyJson = JsonConvert.SerializeObject(bodyData);
        var tenantsAPI = LorsaniaCloud.TenantsAPI;
        
        using UnityWebRequest request = UnityWebRequest.Post(tenantsAPI.TenantUsers(tenant.tenantId), bodyJson, "application/json");
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            throw new Exception();
        }

        return JsonConvert.DeserializeObject<List<LorsaniaTenantUserAccess>>(request.downloadHandler.text)!;
    }

    public async Task<List<LorsaniaTenantUserAccess>> RemoveUser(LorsaniaTenant tenant, LorsaniaTenantUserAccess userAccess)
    {
        var tenantsAPI = LorsaniaCloud.TenantsAPI;
        
        using UnityWebRequest request = UnityWebRequest.Delete(tenantsAPI.TenantUser(tenant.tenantId, userAccess.userName));
        // UnityWebRequest.Delete creates no download handler, so one is attached here; without it,
        // reading downloadHandler.text for the reply or the error log would fail.
        request.downloadHandler = new DownloadHandlerBuffer();
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            throw new Exception();
        }

        return JsonConvert.DeserializeObject<List<LorsaniaTenantUserAccess>>(request.downloadHandler.text)!;
    }

    public async Task RemoveProjectFromTenant(LorsaniaTenant tenant, string projectGuid, string projectName, Action onSuccess, Action onFailure)
    {
        var tenantsAPI = LorsaniaCloud.TenantsAPI;
        
        using UnityWebRequest request = UnityWebRequest.Delete(tenantsAPI.DeleteProject(tenant.tenantId, projectGuid, projectName));
        // Same reason as in RemoveUser: both the reply text and the error log need a buffer.
        request.downloadHandler = new DownloadHandlerBuffer();
        MainToken.Authenticate(request, IAuthenticationApi.BearerFormat);
        await request.SendWebRequest();

        if (request.result != UnityWebRequest.Result.Success)
        {
            LogRequestError(request);
            // onFailure runs before the exception, so callers get both the callback and a faulted
            // task; onSuccess runs only when the request succeeds.
            onFailure?.Invoke();
            throw new Exception();
        }

        onSuccess?.Invoke();
    }
}
