/*
 * Checks that text entered for one registered tooltip comes back to it as its next version and
 * leaves a second tooltip alone. The fake panel raises its events straight from Enter and Cancel,
 * and the fake view counts the refresh and cancel calls it receives. The fake tooltip keeps its
 * versions in a list that OnNewVersion inserts into. The test wires these into a controller over
 * an event-sourcing API with a fake event store, then checks the versions, the key of the first
 * stored event and the view's counts.
 */
using System;
using System.Collections.Generic;
using Quanovia.Runtime.Common;
using UnityEngine;
using Xunit;

/// <summary>Tooltips: a text the user enters becomes the tooltip's next version.</summary>
public class TooltipTests
{
    class Panel : ITooltipUserInputPanel
    {
        /// <summary>
        /// Each event starts with an empty delegate, so Enter and Cancel can raise it with no null
        /// check, even before the controller subscribes.
        /// </summary>
        public event Action OnCancelTooltip = delegate { };
        public event Action OnRefreshTooltip = delegate { };
        public event Action<IPersistentHoverTooltip, string> OnVersionTooltip = delegate { };
        public bool Editing => false;
        public void Hide() { }
        public void Show(HoverTooltip hoverTooltip, Vector2 mousePos) { }
        public void Enter(IPersistentHoverTooltip tooltip, string text) => OnVersionTooltip(tooltip, text);
        public void Cancel() => OnCancelTooltip();
    }

    class View : ITooltipSystemView
    {
        public int Cancelled, Refreshed;
        public void CancelTooltip() => Cancelled++;
        public void RefreshTooltipPanel() => Refreshed++;
        public void TrackTooltip(HoverTooltip hoverTooltip, Vector2 mousePos) { }
        public void UntrackTooltip(HoverTooltip hoverTooltip) { }
    }

    class Tooltip : IPersistentHoverTooltip
    {
        /// <summary>
        /// Starting with one entry puts the first entered text at index 1, and Text reads the last
        /// entry.
        /// </summary>
        public readonly List<string> Versions = new() { "first" };
        public string GUID { get; init; }
        public int VersionCount => Versions.Count;
        public string Text => Versions[^1];
        public string this[int index] => Versions[index];
        /// <summary>
        /// Inserts at the version number the data carries rather than appending, so the list
        /// position matches that number.
        /// </summary>
        public Action<TooltipVersionData> OnNewVersion => data => Versions.Insert(data.Version, data.Value);
    }

    [Fact]
    public void AnEnteredTextComesBackAsTheRegisteredTooltipsNextVersion()
    {
        Features.Application.Level = FeatureLevel.Full;
        var events = new FakeEventService();
        // The error callback rethrows whatever it is handed, so a reported error surfaces as a
        // test failure.
        var api = new EventSourcingApi(events, new FakeViewService(), new EventCallbacks(), e => throw e, new ProjectStringGuid("p1"));
        var panel = new Panel();
        var view = new View();
        // Disposed when the test ends.
        using var controller = new TooltipController(api, panel, view);
        var tooltip = new Tooltip { GUID = "tip-1" };
        var other = new Tooltip { GUID = "tip-2" };
        controller.Register(tooltip);
        controller.Register(other);

        // Enter only raises OnVersionTooltip, so anything that reaches the tooltip has to go
        // through the controller's handler.
        panel.Enter(tooltip, "second");
        panel.Cancel();

        Assert.Equal(new[] { "first", "second" }, tooltip.Versions);
        Assert.Single(other.Versions);
        // The stored event's key holds the tooltip's GUID, not the project's "p1".
        Assert.Equal("tip-1/tooltip/tip-1/version", FakeEventService.Read(events.Store[0]).Key);
        // One Enter and one Cancel give exactly one refresh and one cancel on the view.
        Assert.Equal((1, 1), (view.Refreshed, view.Cancelled));
    }
}
