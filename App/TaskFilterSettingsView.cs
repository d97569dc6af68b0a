/*
 * Settings panel that ties the search inputs and three-state buttons to the injected task filter
 * for its lifetime, binding them in Awake and unbinding them in OnDestroy. The PDS toggle is
 * handled apart from them. It is interactable only while CanPdsFilter is true, its clicks are
 * passed on through OnPDSFilterButtonClicked, and its on state shows whether the current PDS set
 * list is valid.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

public class TaskFilterSettingsView : MonoBehaviour, ITaskFilterSettingsView
{
    [Inject] public readonly ITaskFilter TaskFilter;
    
    [field:Header("Inputs")]
    [field:SerializeField] public TMP_InputField TaskSearchInput     { get; private set; }
    [field:SerializeField] public TMP_InputField ResourceSearchInput { get; private set; }
    
    [field:Header("Three State Buttons")]
    [field:SerializeField] public ThreeStateButton ResourceFilter { get; private set; }
    [field:SerializeField] public ThreeStateButton BimLinkFilter  { get; private set; }
    [field:SerializeField] public ThreeStateButton LeafTaskFilter { get; private set; }

    [field:Header("Toggles")]
    [field:SerializeField] public TBToggle PDSFilterToggle { get; private set; }

    public event Action OnPDSFilterButtonClicked = delegate { };

    protected virtual void Awake()
    {
        TaskSearchInput    .Bind(TaskFilter.TaskSearchFilter);
        ResourceSearchInput.Bind(TaskFilter.ResourceSearchFilter);
        ResourceFilter     .Bind(TaskFilter.ResourceTaskVisibility);
        BimLinkFilter      .Bind(TaskFilter.BimLinkTaskVisibility);
        LeafTaskFilter     .Bind(TaskFilter.LeafTaskVisibility);

        TaskFilter.CanPdsFilter.OnValueChangedTo += SetPDSFilterActive;
        PDSFilterToggle.onValueChanged.AddListener(OnPDSFilterToggleChangedInternal);
        TaskFilter.PdsFilterSetList.OnValueChanged += UpdatePDSFilterToggleDisplayState;
        
        // Applies the current state once, since both handlers run only on later changes.
        SetPDSFilterActive(TaskFilter.CanPdsFilter);
        
        UpdatePDSFilterToggleDisplayState();
    }

    protected virtual void OnDestroy()
    {
        TaskSearchInput    .UnBind(TaskFilter.TaskSearchFilter);
        ResourceSearchInput.UnBind(TaskFilter.ResourceSearchFilter);
        ResourceFilter     .UnBind(TaskFilter.ResourceTaskVisibility);
        BimLinkFilter      .UnBind(TaskFilter.BimLinkTaskVisibility);
        LeafTaskFilter     .UnBind(TaskFilter.LeafTaskVisibility);

        TaskFilter.CanPdsFilter.OnValueChangedTo -= SetPDSFilterActive;
        PDSFilterToggle.onValueChanged.RemoveListener(OnPDSFilterToggleChangedInternal);
        TaskFilter.PdsFilterSetList.OnValueChanged    -= UpdatePDSFilterToggleDisplayState;
    }

    private void SetPDSFilterActive(bool active)
    {
        PDSFilterToggle.SetInteractable(active);
    }
    
    /// <summary>
    /// The click does not decide the toggle's state. Listeners are told first, then a delayed call
    /// sets the toggle on without raising this handler again.
    /// </summary>
    private void OnPDSFilterToggleChangedInternal(bool a)
    {
        OnPDSFilterButtonClicked();
        DelayCall.AddUnique(() => PDSFilterToggle.SetIsOnWithoutNotify(true));
    }

    /// <summary>
    /// SetIsOnWithoutNotify keeps this display update from counting as a click.
    /// </summary>
    public void UpdatePDSFilterToggleDisplayState()
    {
        bool filterIsValid = PdsFilterSetList.IsValid(TaskFilter.PdsFilterSetList.Value);

        PDSFilterToggle.SetIsOnWithoutNotify(filterIsValid);
    }
}
