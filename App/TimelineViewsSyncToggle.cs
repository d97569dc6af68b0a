/*
 * Binds a UI toggle to whether a leader is set for time spans and task filters. Turning the toggle
 * on makes this view's time span and task filter the leaders, but only where no leader is set yet.
 * Turning it off clears both leaders. Leader changes drive the toggle back: both set turns it on,
 * both cleared turns it off, and a mixed state leaves it as it is.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimelineViewsSyncToggle : MonoBehaviour
{
    #region DisposeConditions

    [Inject]
    public readonly ITimeSpanView TimeSpanView;

    [Inject]
    public readonly ITimeSpanViews TimeSpanViews;

    [Inject]
    public readonly ITaskFilter TaskFilter;

    [Inject]
    public readonly ITaskFilters TaskFilters;

    #endregion

    #region Serialized Fields

    [field: SerializeField]
    public Toggle Toggle
    {
        get;
        private set;
    }

    #endregion

    #region MonoBehaviour

    protected virtual void Awake()
    {
        Toggle.onValueChanged.AddListener(OnToggleChanged);
    }

    protected virtual void OnEnable()
    {
        // Without both leader holders, there is nothing to subscribe to and the toggle is not
        // synced.
        if (TimeSpanViews.Leader == null || TaskFilters.Leader == null)
        {
            return;
        }
        
        TimeSpanViews.Leader.OnValueChanged += OnLeaderChanged;
        TaskFilters.Leader.OnValueChanged += OnLeaderChanged;

        // Setting isOn raises onValueChanged when the value actually changes. If only one leader
        // is set and the toggle was on, this turns it off, and the listener then clears both
        // leaders.
        Toggle.isOn = TimeSpanViews.Leader.Value != null && TaskFilters.Leader.Value != null;
    }

    protected virtual void OnDisable()
    {
        if (TimeSpanViews.Leader == null || TaskFilters.Leader == null)
        {
            return;
        }
        
        TimeSpanViews.Leader.OnValueChanged -= OnLeaderChanged;
        TaskFilters.Leader.OnValueChanged -= OnLeaderChanged;
    }

    #endregion

    private void OnToggleChanged(bool isOn)
    {
        if (isOn)
        {
            // An existing leader is kept, even when it belongs to another view.
            if (TimeSpanViews.Leader.Value == null)
            {
                TimeSpanViews.Leader.Value = TimeSpanView;
            }

            if (TaskFilters.Leader.Value == null)
            {
                TaskFilters.Leader.Value = TaskFilter;
            }
        }
        else
        {
            // Turning the toggle off clears the leaders, whichever view or filter holds them.
            TimeSpanViews.Leader.Value = null;
            TaskFilters.Leader.Value = null;
        }
    }

    private void OnLeaderChanged()
    {
        if (TimeSpanViews.Leader.Value != null && TaskFilters.Leader.Value != null)
        {
            Toggle.isOn = true;
        }
        else if (TimeSpanViews.Leader.Value == null && TaskFilters.Leader.Value == null)
        {
            Toggle.isOn = false;
        }
    }
}
