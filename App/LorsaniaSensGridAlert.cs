/*
 * Wraps an alert record and its alert type as a selectable item. Its display values come from the
 * type and from the attached DatumAlert timestamp. The colour is worked out on first read and then
 * cached. The image is fetched through a WebImage created on first request and reused after that.
 */
using System;
using SensGrid;
using UnityEngine;
using UnityEngine.Networking;

public class LorsaniaSensGridAlert : ISelectable
{
    public string SelectableName => Name;
    public string SelectableType => "Alert";

    public string Name => AlertType?.Name ?? "Missing Type";
    public long InstrumentId => Alert.PrjInstruId;
    /// <summary>
    /// "g" gives a culture-dependent short date and time for display. SortableDate uses "s" so that
    /// it orders correctly as a string.
    /// </summary>
    public string DateLabel => DatumAlert.Timestamp.ToString("g");
    public string SortableDate => DatumAlert.Timestamp.ToString("s");
    public string Code => AlertType?.Code;
    public DateTime Date => DatumAlert.Timestamp;
    public Color Color
    {
        get
        {
            // Cached on first read. Alerts with no type or an empty colour string get white.
            if (!_color.HasValue)
            {
                _color = GetAlertColor();
            }
            return _color.Value;
        }
    }

    public readonly AlertDatum Alert;
    public readonly AlertType AlertType;
    /// <summary>
    /// Both are assigned outside the constructor, and Date, DateLabel and SortableDate read from
    /// DatumAlert.
    /// </summary>
    public StreamObject StreamObject;
    public LorsaniaSensGridInstrument.DatumAlert DatumAlert;
    private IThumbnail _imageThumbnail;
    private Color? _color;

    public LorsaniaSensGridAlert(AlertDatum alertDatum, AlertType alertType)
    {
        Alert = alertDatum;
        AlertType = alertType;
    }

    private Color GetAlertColor()
    {
        if (AlertType == null || string.IsNullOrEmpty(AlertType.AlertColor))
        {
            return Color.white;
        }

        return LorsaniaSensGridUtilities.GetSensGridColourFromString(AlertType.AlertColor);
    }

    public void GetImage(Action<Texture2D> onImageReceived)
    {
        if (Alert.ImageUrl != null)
        {
            // One WebImage per alert, so repeated calls reuse the same thumbnail source instead of
            // starting a new one each time.
            _imageThumbnail ??= new WebImage(Alert.ImageUrl);
            _imageThumbnail.GetThumbnail(onImageReceived);
        }
        else
        {
            // With no image URL the callback runs at once with null.
            onImageReceived(null);
        }
    }
}
