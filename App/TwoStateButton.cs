/*
 * Toggles a boolean on each click and shows the OnItems or the OffItems to match. Clicks and
 * SetState(bool) raise OnStateChanged with the new value, while SetStateWithoutNotify only updates
 * the objects. Awake draws the inspector state once without notifying.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class TwoStateButton : MonoBehaviour
{
    [SerializeField] private bool _state;
    
    public bool State => _state;

    [field: SerializeField] public Button Button { get; private set; }
    [field: SerializeField] public GameObject[] OffItems { get; private set; }
    [field: SerializeField] public GameObject[] OnItems { get; private set; }

    /// <summary>
    /// Starting with an empty handler lets NotifyState invoke the event without a null check.
    /// </summary>
    public event Action<bool> OnStateChanged = _ => { };
    
    private void Awake()
    {
        Button.onClick.AddListener(CycleState);
        SetState();
    }

    private void CycleState()
    {
        _state = !_state;
        SetState();
        NotifyState();
    }

    private void SetState()
    {
        for (var index = 0; index < OffItems.Length; index++)
            OffItems[index]?.SetActive(!_state);

        for (var index = 0; index < OnItems.Length; index++)
            OnItems[index]?.SetActive(_state);
    }
    
    private void NotifyState() => OnStateChanged(_state);

    public void SetState(bool state)
    {
        // Setting the current value again does nothing and raises no event, while
        // SetStateWithoutNotify always redraws.
        if (_state == state)
            return;

        _state = state;
        SetState();
        NotifyState();
    }

    public void SetStateWithoutNotify(bool state)
    {
        _state = state;
        SetState();
    }
}
