using System;
using Quanovia.Runtime.Common;

/// <summary>
/// Tracks the persistent tooltips on show, passes the user input panel's cancel and refresh to the
/// tooltip view, sends the panel's new tooltip texts as version events and hands each received
/// version to its tooltip.
/// </summary>
public class TooltipController : ITooltipController, IDisposable
{
    public readonly IEventSourcingApi EventSourcingApi;
    public readonly ITooltipUserInputPanel UserInputPanel;
    public readonly ITooltipSystemView SystemView;

    public IEventfulHashSet<IPersistentHoverTooltip> ToolTips { get; } = new EventfulHashSet<IPersistentHoverTooltip>();

    public TooltipController(IEventSourcingApi eventSourcingApi, ITooltipUserInputPanel userInputPanel, ITooltipSystemView systemView)
    {
        EventSourcingApi = eventSourcingApi;
        UserInputPanel = userInputPanel;
        SystemView = systemView;

        UserInputPanel.OnCancelTooltip += SystemView.CancelTooltip;
        UserInputPanel.OnRefreshTooltip += SystemView.RefreshTooltipPanel;
        UserInputPanel.OnVersionTooltip += SendVersion;
        EventSourcingApi.Callbacks.Add<TooltipVersionData>(OnVersion);
    }

    public void Dispose()
    {
        UserInputPanel.OnCancelTooltip -= SystemView.CancelTooltip;
        UserInputPanel.OnRefreshTooltip -= SystemView.RefreshTooltipPanel;
        UserInputPanel.OnVersionTooltip -= SendVersion;
        EventSourcingApi.Callbacks.Remove<TooltipVersionData>();
    }

    public void Register(IPersistentHoverTooltip persistentHoverTooltip) => ToolTips.Add(persistentHoverTooltip);

    public void UnRegister(IPersistentHoverTooltip persistentHoverTooltip) => ToolTips.Remove(persistentHoverTooltip);

    /// <summary>
    /// The new text becomes the tooltip's next version.
    /// </summary>
    void SendVersion(IPersistentHoverTooltip tooltip, string text)
    {
        var data = new TooltipVersionData { GUID = tooltip.GUID, Version = tooltip.VersionCount, Value = text };
        EventSourcingApi.SendEvent(tooltip.GUID, data);
    }

    void OnVersion(IEvent<TooltipVersionData> iEvent)
    {
        var data = iEvent.Data;
        foreach (var tooltip in ToolTips)
        {
            if (tooltip.GUID == data.GUID)
                tooltip.OnNewVersion?.Invoke(data);
        }
        SystemView.RefreshTooltipPanel();
    }
}
