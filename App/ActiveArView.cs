/*
 * Holds the AR view being edited as an eventful value, along with a snapshot used to detect
 * unsaved changes. It also carries the editor's visibility-set, filter and date-range state. Its
 * events let other code ask for a new view to be created or an existing one edited, and learn when
 * the editor closes.
 */
using System;
using Esri.ArcGISMapsSDK.Utils.GeoCoord;
using Lorsania;

public class ActiveArView : EventfulValue<ArView>, IActiveArView
{
    public ArView OriginalArView { get; set; }

    /// <summary>
    /// A missing current view or a missing snapshot counts as a match, so "no changes" is reported
    /// until both exist.
    /// </summary>
    public bool MatchesOriginal()
    {
        if (Value == null || OriginalArView == null)
            return true;

        return Value.Matches(OriginalArView);
    }

    public void SetOriginalView()
    {
        if (Value == null)
            return;

        OriginalArView = Value.Clone();
        // The date range comes from the editor's own start and end values, none while its range is
        // off (as the view's), so the snapshot holds the range being edited.
        ArViewTimeInfo.SetDateRange(OriginalArView, HasDateRange ? new DateTimePeriod(StartDate.Value, EndDate.Value) : default);
    }

    public void CreateNewView()
    {
        OnCreateNewView();
    }

    public void EditNewView(ArView view)
    {
        OnEditNewView(view);
    }

    public void OnEditorViewClosed()
    {
        OnEditorClosed();
    }

    /// <summary>
    /// Each event starts with an empty handler, so raising it with no subscribers does not throw.
    /// </summary>
    public event Action OnEditorClosed = () => { };

    public event Action OnCreateNewView = () => { };

    public event Action<ArView> OnEditNewView = (a) => { };

    public EventfulList<VisibilitySet> CurrentVisibilitySets { get; } = new();

    public EventfulValue<ProjectFilterMode> CurrentFilterMode { get; } = new();
    public EventfulValue<float> CurrentFilterModeValue { get; } = new();
    public EventfulValue<VisibilitySetQuality> CurrentFilterModeValueQuality { get; } = new();

    public EventfulValue<bool> HasDateRange { get; } = new();
    public EventfulValue<DateTime> StartDate { get; } = new();
    public EventfulValue<DateTime> EndDate { get; } = new();
}
