/*
 * Answers each pull event by calling PullFromTo on the event-sourcing API with the event's EventId
 * as both bounds. The handler is registered on construction and removed on Dispose.
 */
using System;

namespace Lorsania
{
    public class SaucyDataController : IDisposable
    {
        public readonly IEventSourcingApi EventSourcingApi;

        public SaucyDataController(IEventSourcingApi eventSourcingApi)
        {
            EventSourcingApi = eventSourcingApi;
            EventSourcingApi.Callbacks.Add<PullEventData>(HandlePullEvent);
        }

        public void Dispose()
        {
            EventSourcingApi.Callbacks.Remove<PullEventData>();
        }

        public void HandlePullEvent(IEvent<PullEventData> iEvent) =>
            EventSourcingApi.PullFromTo(iEvent.Data.EventId, iEvent.Data.EventId);
    }
}
