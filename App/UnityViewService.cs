using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Reads the backend's view of the chosen tenant (the latest event of each key) for a project, a
/// page at a time, or for whole object types.
/// </summary>
public class UnityViewService : IViewService
{
    public readonly ICurrentTenantIdProvider TenantId;
    public readonly IMainToken AuthApi;

    private readonly Dictionary<string, IEvent> KeyToEvent = new Dictionary<string, IEvent>();

    private EventsAPI API => LorsaniaCloud.EventsAPI;

    public ulong MostRecentEventId { get; private set; }

    public UnityViewService(ICurrentTenantIdProvider tenantId, IMainToken authApi, IEventService eventService)
    {
        TenantId = tenantId;
        AuthApi = authApi;
        // The events received since the view loaded update it, as the backend's view does.
        eventService.OnEventReceived += @event => Keep(new[] { @event });
    }

    public Task Startup() => Task.CompletedTask;

    public Task Reset()
    {
        KeyToEvent.Clear();
        MostRecentEventId = 0;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Pages through the project's view until a page comes back shorter than the page size.
    /// </summary>
    public async Task LoadProject(string projectId)
    {
        ulong? fromId = null;
        while (true)
        {
            var page = await Get(API.GetViewForProjectPaginated(TenantId.TenantId, projectId, fromId));
            Keep(page);
            if (page.Length < EventsAPI.PaginationLimit) break;
            fromId = page.Max(e => e.Id) + 1;
        }
    }

    public Task LoadObjectTypes(string[] objectTypes) => LoadObjectTypesForTenant(TenantId.TenantId, objectTypes);

    public async Task LoadObjectTypesForTenant(int tenantId, string[] objectTypes)
    {
        foreach (var objectType in objectTypes)
            Keep(await Get(API.GetViewForObjectType(tenantId, objectType)));
    }

    public IEvent[] GetCurrentEvents() => KeyToEvent.Values.OrderBy(e => e.Id).ToArray();

    private void Keep(IEvent[] events)
    {
        foreach (var @event in events)
        {
            // A later event of the same key replaces the earlier one.
            if (@event.Key != null && (!KeyToEvent.TryGetValue(@event.Key, out var kept) || kept.Id <= @event.Id))
                KeyToEvent[@event.Key] = @event;
            MostRecentEventId = Math.Max(MostRecentEventId, @event.Id);
        }
    }

    private async Task<IEvent[]> Get(string url)
    {
        using var request = UnityWebRequest.Get(url);
        AuthApi.Authenticate(request);
        await request.SendWebRequest();
        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log($"{request.result}, {request.error}, {request.downloadHandler.text}");
            throw new ApplicationException("Could not retrieve eventsource view");
        }
        return JsonConvert.DeserializeObject<BaseEvent[]>(request.downloadHandler.text) ?? Array.Empty<IEvent>();
    }
}
