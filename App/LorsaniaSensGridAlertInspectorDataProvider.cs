/*
 * Fills the alert inspector panel when exactly one alert is among the inspector targets. It sets
 * the field list, the video, an image that arrives later, and a "Go to" action that uses the same
 * timeline-or-focus choice as double-clicking in the alert menu. _shownAlert remembers the alert
 * on display so that a late image callback for an earlier alert is dropped.
 */
using Deets;
using UnityEngine;
using Zenject;

public class LorsaniaSensGridAlertInspectorDataProvider : IInspectorDataProvider
{
    public Feature Feature => Features.LiveAsBuilt;
    public readonly IStreamObjectFollower Follower;
    public readonly IStreamTimeline StreamTimeline;
    /// <summary>
    /// Each ProvideData call rebinds this action to the alert it is showing.
    /// </summary>
    public NamedAction _goToAction = new NamedAction("Go to");
    private LorsaniaSensGridAlert _shownAlert;

    public LorsaniaSensGridAlertInspectorDataProvider(IStreamObjectFollower follower, IStreamTimeline streamTimeline)
    {
        Follower = follower;
        StreamTimeline = streamTimeline;
    }

    public void ProvideData(InspectorData data)
    {
        // With zero alerts or more than one among the targets, nothing here changes.
        if (data.Targets.TryGetOnlyOneOfType<LorsaniaSensGridAlert>(out var alert))
        {
            SetData(data, alert);

            var settings = data.GetOrCreate<LorsaniaSensGridAlertInspectorData>();

            _goToAction = _goToAction.WithAction(() =>
            {
                // Outside the loaded device range the timeline moves to the alert date; inside it,
                // the follower focuses the object at that time.
                if (alert.Date < StreamTimeline.DeviceDataRange.Value.DeviceTimeStart || alert.Date > StreamTimeline.DeviceDataRange.Value.DeviceTimeEnd)
                {
                    StreamTimeline.GoToDateWithOffset(alert.Date);
                }
                else
                {
                    Follower.FocusObjectAndTime(alert.StreamObject, alert.Date);
                }
            });
            settings.Value.Actions.SetContents(new NamedAction[] { _goToAction });
        }
    }

    private void SetData(InspectorData data, LorsaniaSensGridAlert alert)
    {
        var settings = data.GetOrCreate<LorsaniaSensGridAlertInspectorData>();

        _shownAlert = alert;
        // A null alert clears the image, video and fields, then signals a single change.
        if (alert == null)
        {
            settings.Value.AlertData = null;
            settings.Value.Video.Value = null;
            settings.Value.Image.Value = null;
            settings.InvokeOnValueChanged();
            return;
        }

        // The image may come back later. If alert A is shown and then alert B is shown before A's
        // image arrives, _shownAlert is B, so A's result is dropped instead of replacing B's
        // image.
        alert.GetImage(image =>
        {
            if (!ReferenceEquals(_shownAlert, alert))
            {
                return;
            }
            settings.Value.Image.Value = image != null ? new ImageFieldViewData(alert.Name, image) : null;
        });
        // The video is set at once from its URL string; only the image waits for a callback.
        settings.Value.Video.Value = alert.Alert.VideoUrl != null ? new VideoFieldViewData(alert.Name, alert.Alert.VideoUrl.ToString()) : null;

        // The AlertType row shows alert.Name, which is the type name or "Missing Type".
        var alertData = new EventfulField[]
        {
            EventfulField.Create(nameof(LorsaniaSensGridAlert.Name), alert.Name),
            EventfulField.Create(nameof(LorsaniaSensGridAlert.Code), alert.Code),
            EventfulField.Create(nameof(LorsaniaSensGridAlert.AlertType), alert.Name),
            EventfulField.Create("Device", alert.StreamObject?.DisplayName),
            EventfulField.Create("TriggeredOn", alert.DateLabel),
            EventfulField.Create(nameof(alert.Alert.TriggeredBy), alert.Alert.TriggeredBy),
            EventfulField.Create(nameof(alert.Alert.Message), alert.Alert.Message),
            EventfulField.Create(nameof(alert.Alert.OnHold), alert.Alert.OnHold.ToString()),
            EventfulField.Create(nameof(alert.Alert.InQt), alert.Alert.InQt.ToString()),
            EventfulField.Create(nameof(alert.Alert.Disqualified), alert.Alert.Disqualified.ToString())
        };

        settings.Value.AlertData = alertData;
        // One change notification is raised after all fields have been replaced.
        settings.InvokeOnValueChanged();
    }
}
