using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Simple Unity Behaviour for handling binding a toggle to a eventful value bool controlling whether to show the timeline controls
/// </summary>
public class TimelineControlsVisibilityToggle : MonoBehaviour
{
    [Inject]
    public readonly IProjectTimeline ProjectTimeline;
    
    [field: SerializeField]
    public Toggle Toggle { get; private set; }

    protected virtual void OnEnable()
    {
        // Binding on enable and unbinding on disable keeps the toggle synced only while active,
        // and the binding never outlives the object.
        Toggle.Bind(ProjectTimeline.ControlsVisibilityToggle);
    }

    protected virtual void OnDisable()
    {
        Toggle.UnBind(ProjectTimeline.ControlsVisibilityToggle);
    }
}
