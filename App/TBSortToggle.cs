/*
 * Cycles a sort state on button clicks, from None to Ascending and then alternating Ascending and
 * Descending, so clicking never returns to None. The state is mirrored on a wrapped TBToggle and
 * on two direction indicators. State is an EventfulValue whose change handler is attached in Awake
 * through InvokeAndRegisterOnValueChangedTo.
 */
using UnityEngine;
using UnityEngine.UI;

public class TBSortToggle : MonoBehaviour, ITBToggle
{
    [SerializeField] private TBToggle _toggle;
    [SerializeField] private Button _button;
    [SerializeField] private GameObject _ascending;
    [SerializeField] private GameObject _descending;
    
    public enum SortState
    {
        None,
        Ascending,
        Descending
    }
    
    public readonly EventfulValue<SortState> State = new EventfulValue<SortState>();
    
    private void Awake()
    {
        _button.onClick.AddListener(OnButtonClick);
        State.InvokeAndRegisterOnValueChangedTo(OnStateChanged);
    }

    private void OnButtonClick()
    {
        State.Value = State.Value switch
        {
            SortState.None => SortState.Ascending,
            SortState.Ascending => SortState.Descending,
            SortState.Descending => SortState.Ascending,
            _ => throw Unhandled.GetUnhandledException(State.Value)
        };
    }

    private void OnStateChanged(SortState state)
    {
        // The toggle reads on for either direction and off only for None.
        SetIsOnForceNotify(state != SortState.None);
        _ascending.SetActive(state == SortState.Ascending);
        _descending.SetActive(state == SortState.Descending);
    }
    
    public void SetIsOnForceNotify(bool value)
    {
        _toggle.SetIsOnForceNotify(value);
    }

    public void SetIsOnWithoutNotify(bool value)
    {
        _toggle.SetIsOnWithoutNotify(value);
    }

    public void SetLabel(string label)
    {
        _toggle.SetLabel(label);
    }
}
