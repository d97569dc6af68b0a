/*
 * Tests that events sent through EventSourcingApi reach the ViewStateDataController callbacks,
 * that events from another project are dropped, and that replay rebuilds a controller. Replay can
 * come from the view service at construction or from pulling the store. Several fakes built on the
 * one events.Store list see the same events.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xunit;

public class EventSourcingTests
{
    /// <summary>
    /// The error callback rethrows, so a failure inside event handling fails the test. The project
    /// string sets the key prefix, for example "p1".
    /// </summary>
    static EventSourcingApi NewApi(IEventService events, IViewService view, string project = "p1")
        => new EventSourcingApi(events, view, new EventCallbacks(), e => throw e, new ProjectStringGuid(project));

    [Fact]
    public async Task SentEventsReachTheirCallbacksAndReplayRebuildsAController()
    {
        // Sending is gated by feature levels, so the level is set to Full first.
        Features.Application.Level = FeatureLevel.Full;
        var events = new FakeEventService();
        var api = NewApi(events, new FakeViewService());
        var controller = new ViewStateDataController(api);

        var guid = controller.CreateNewViewState(new ViewStateCreateData { Name = "North" }, new List<ViewStateVisibilityData>());
        controller.RenameViewState(guid, "South");
        Assert.Equal("South", controller.ViewStates[guid].Name);
        // Store[1] holds the second event, the rename, whose key is the project, "viewstate", the
        // guid and "rename".
        Assert.Equal("p1/viewstate/" + guid + "/rename", FakeEventService.Read(events.Store[1]).Key);

        // Another project's events are dropped before any callback.
        var otherProject = new ViewStateDataController(NewApi(new FakeEventService(events.Store), new FakeViewService(), "p2"));
        await otherProject.EventSourcingApi.PullFromTo(0, 10);
        Assert.Empty(otherProject.ViewStates);

        // Replay from the current view (on construction) and from the event store.
        var fromView = new ViewStateDataController(NewApi(new FakeEventService(), new FakeViewService(events.Store)));
        var pulled = new ViewStateDataController(NewApi(new FakeEventService(events.Store), new FakeViewService()));
        // Ids above 0 and up to 1 select only the create event, so this controller keeps the name
        // "North".
        await pulled.EventSourcingApi.PullFromTo(0, 1);
        Assert.Equal("South", fromView.ViewStates[guid].Name);
        Assert.Equal("North", pulled.ViewStates[guid].Name);
    }
}
