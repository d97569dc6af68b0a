/*
 * Keeps a TimeScaleView's date range equal to the stream view bounds. It subscribes on Start and
 * pushes the current bounds once, so the scale is right before the first change.
 */
using UnityEngine;

[RequireComponent(typeof(TimeScaleView))]
public class StreamTimeScaleView : MonoBehaviour
{
    [field: SerializeField]
    public TimeScaleView TimeScaleView { get; private set; }

    [Inject]
    public readonly ITimeSpanView TimeSpanView;

    private void OnValidate()
    {
        TimeScaleView = GetComponent<TimeScaleView>();
    }

    private void Start()
    {
        TimeSpanView.ViewBounds.OnValueChangedTo += TimeScaleView.SetDateRange;
        TimeScaleView.SetDateRange(TimeSpanView.ViewBounds.Value);
    }

    private void OnDestroy()
    {
        TimeSpanView.ViewBounds.OnValueChangedTo -= TimeScaleView.SetDateRange;
    }
}
