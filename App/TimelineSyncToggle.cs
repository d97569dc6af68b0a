using Deets;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Binds the UI toggle to the shared sync flag only while the toggle is enabled.
/// </summary>
public class TimelineSyncToggle : MonoBehaviour
{
    [Inject] public readonly ITimelineSync TimelineSync;


    [field: SerializeField]
    public Toggle Toggle { get; private set; }


    protected virtual void OnEnable()
    {
        Toggle.Bind(TimelineSync.IsEnabled);
    }

    protected virtual void OnDisable()
    {
        Toggle.UnBind(TimelineSync.IsEnabled);
    }
}
