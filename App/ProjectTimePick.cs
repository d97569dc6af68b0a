/*
 * Links a time pick control to the project's current time through the shared view range. When the
 * time or the range changes, the current time becomes a 0 to 1 position within the view bounds for
 * the control. A pick made on the control is mapped back to a time and written to the timeline.
 */
using UnityEngine;

[RequireComponent(typeof(TimePick))]
public class ProjectTimePick : MonoBehaviour
{
    [field:SerializeField] public TimePick TimePick { get; private set; }

    [Inject] public readonly ITimeSpanView     TimeSpanView;
    [Inject] public readonly IProjectTimeline ProjectTimeline;

    private void OnValidate()
    {
        TimePick = GetComponent<TimePick>();
    }

    private void Start()
    {
        ProjectTimeline.CurrentDateTime.OnValueChanged += CurrentDateTimeChanged;

        TimeSpanView.ViewBounds   .OnValueChanged     += CurrentDateTimeChanged;
        TimePick    .OnSetCurrentDateTime             += OnSetCurrentDateTime;

        // Pushes the starting position once, since the handlers run only on later changes.
        CurrentDateTimeChanged();
    }

    private void OnDestroy()
    {
        ProjectTimeline.CurrentDateTime.OnValueChanged -= CurrentDateTimeChanged;

        TimeSpanView.ViewBounds   .OnValueChanged       -= CurrentDateTimeChanged;
        TimePick    .OnSetCurrentDateTime               -= OnSetCurrentDateTime;
    }

     public void CurrentDateTimeChanged()
        => TimePick.CurrentDateTimeChanged(TimeSpanView.ViewBounds.Value.InverseLerp(ProjectTimeline.CurrentDateTime));

    private void OnSetCurrentDateTime(float normalizedPos)
    {
        // In a ten-day view, a pick at 0.3 lands three days after the view's start.
        var dateTime = TimeSpanView.ViewBounds.Value.Lerp(normalizedPos);

        ProjectTimeline.CurrentDateTime.Value = dateTime;
    }
}
