/*
 * Wraps one instrument as a selectable, searchable device with a mesh, and exposes its current
 * reading and alerts as observable values. The constructor hooks the instrument's Data list. Each
 * addition defers UpdateCurrent through DelayCall, and UpdateCurrent sets Current once from the
 * newest entry and then unhooks itself. CurrentAlert is derived: it follows SelectedAlert when one
 * is chosen, and otherwise follows LatestAlert. Clear empties the data, resets the values and
 * hooks the list again so the next readings set Current.
 */
using System;
using UnityEngine;

public class StreamObject : ISelectable, IHasMesh, IHasTags
{
    public const string DefaultModel = "Default";

    public string SelectableName => DisplayName;
    public string SelectableType => "Device";

    public string[] SearchTags
    {
        get
        {
            // Built on first read and cached in _searchTags, so later changes to these instrument
            // fields do not reach the search tags.
            return _searchTags ??= new string[]{InstrumentId.ToString(),
                                                InstruName,
                                                SetupBy,
                                                Model,
                                                PlantNumber,
                                                PlantType,
                                                SiteName,
                                                Notes};
        }
    }

    public StreamModel StreamModel { get; set; }

    public Renderer[] Renderers
    {
        // Returns an empty array when no model is attached or the model has been destroyed, so
        // callers can loop over it without a null check.
        get => StreamModel.IsNullOrDestroyed() ? Array.Empty<Renderer>() : StreamModel.Renderers;
    }

    public LorsaniaSensGridInstrument Item
    {
        get;
    }

    /// <summary>
    /// UpdateCurrent writes Current directly only with a non-alert reading; otherwise it uses the
    /// result of FindPreviousNonAlertDatum.
    /// </summary>
    public readonly EventfulValue<LorsaniaSensGridInstrument.Datum> Current = new();
    /// <summary>
    /// CurrentAlert is set by the two constructor handlers and by Clear. A direct write is
    /// overwritten on the next change of LatestAlert or SelectedAlert.
    /// </summary>
    public readonly EventfulValue<LorsaniaSensGridInstrument.DatumAlert> CurrentAlert = new();
    public readonly EventfulValue<LorsaniaSensGridInstrument.DatumAlert> SelectedAlert = new();
    public readonly EventfulValue<LorsaniaSensGridInstrument.DatumAlert> LatestAlert = new();
    public readonly EventfulValue<bool> Active = new();

    public string DisplayName => Item.Instrument.DisplayName;
    public long TenantId => Item.Instrument.TenantId;
    public long ProjectId => Item.Instrument.PrjId;
    public long InstrumentId => Item.Instrument.PrjInstruId;
    public string InstruDisplayName => Item.Instrument.InstruDisplayName;
    public string InstruName => Item.Instrument.InstruName;
    public string SetupBy => Item.Instrument.SetupBy;
    public string Model => Item.Instrument.Model;
    public string PlantNumber => Item.Instrument.PlantNumber;
    public string PlantType => Item.Instrument.PlantType;
    public string SiteName => Item.Instrument.SiteName;
    public string Notes => Item.Instrument.Notes;

    public IThumbnail Thumbnail { get; set; }

    [System.NonSerialized] private string[] _searchTags;

    public DateTimePeriod EventPeriod
    {
        get
        {
            if (Item.Data.Count > 0)
            {
                // Data is read as time-ordered: the first and last timestamps bound the period. An
                // empty list yields the default period.
                return new DateTimePeriod(Item.Data[0].Timestamp, Item.Data[^1].Timestamp);
            }
            return default;
        }
    }

    public StreamObject(LorsaniaSensGridInstrument item)
    {
        Item = item;
        Item.Data.OnItemAdded += OnDataAdded;
        
        // A new latest alert is shown only when none is selected. Otherwise it waits until
        // SelectedAlert goes back to null.
        LatestAlert.OnValueChangedTo += (alert) =>
        {
            if (SelectedAlert.Value == null)
            {
                CurrentAlert.Value = alert;
            }
        };

        // Clearing the selection falls back to the latest alert. For example, with LatestAlert A,
        // selecting B shows B, and deselecting shows A again.
        SelectedAlert.OnValueChangedTo += (alert) =>
        {
            if (alert == null)
            {
                CurrentAlert.Value = LatestAlert.Value;
            }
            else
            {
                CurrentAlert.Value = alert;
            }
        };
    }

    private void OnDataAdded(LorsaniaSensGridInstrument.Datum lorsaniaDatum)
    {
        DelayCall.AddUnique(UpdateCurrent);
    }

    private void UpdateCurrent()
    {
        // Only the first reading is taken; once Current holds one the handler unsubscribes, so later
        // readings do not move Current.
        if (Current.Value == null)
        {
            if (Item.Data.Count == 0)
            {
                return;
            }
            
            // The last element of Data is taken as the newest reading.
            LorsaniaSensGridInstrument.Datum datum = Item.Data[^1];
            if (datum is LorsaniaSensGridInstrument.DatumAlert alert)
            {
                // LatestAlert is set here only while Current is empty, so alerts added after that
                // do not update it through this path.
                LatestAlert.Value = alert;
                // As in StreamAnimation, the position comes from the nearest earlier reading.
                Current.Value = Item.FindPreviousNonAlertDatum(Item.Data.Count - 1);
            }
            else
            {
                Current.Value = datum;
            }

            // If no earlier non-alert reading exists, Current stays null and the handler stays
            // hooked, so the next addition tries again.
            if (Current.Value != null) Item.Data.OnItemAdded -= OnDataAdded;
            return;
        }
    }

    public void Clear()
    {
        Item.Data.Clear();
        // Listens again, so the readings of the next activation set Current.
        Item.Data.OnItemAdded -= OnDataAdded;
        Item.Data.OnItemAdded += OnDataAdded;
        Current.Value = null;
        CurrentAlert.Value = null;
        // LatestAlert is left as it is. If SelectedAlert changes to null here, its handler copies
        // LatestAlert into CurrentAlert after the line above cleared it.
        SelectedAlert.Value = null;
    }
}
