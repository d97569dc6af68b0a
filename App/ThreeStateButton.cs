/*
 * Cycles a button through Off, Positive and Negative on each click and shows only the item group
 * that matches the current state. The State eventful value is the source of truth: clicks and
 * outside code set it. Its change event copies the value into the serialized _state and toggles
 * the groups. Awake seeds State from the inspector value before subscribing, then draws the groups
 * once.
 */
using UnityEngine;
using UnityEngine.UI;

public class ThreeStateButton : MonoBehaviour
{
    [SerializeField] private ThreePhaseState _state;
    
    [field: SerializeField] public Button Button { get; private set; }
    [field: SerializeField] public RectTransform OffItems { get; private set; }
    [field: SerializeField] public RectTransform PositiveItems { get; private set; }
    [field: SerializeField] public RectTransform NegativeItems { get; private set; }
    
    public ThreePhaseState ThreeState => _state;
    
    public readonly EventfulValue<ThreePhaseState> State = new EventfulValue<ThreePhaseState>();
    
    private void Awake()
    {
        Button.onClick.AddListener(CycleState);
        
        // The value is seeded before the handler is added, and the explicit call below draws the
        // starting state.
        State.Value = _state;
        State.OnValueChanged += ShowCurrentState;
        ShowCurrentState();
    }

    private void CycleState()
    {
        // This reads _state, which ShowCurrentState sets to State.Value each time it runs.
        switch (_state)
        {
            case ThreePhaseState.Off:
                State.Value = ThreePhaseState.Positive;
                break;
            case ThreePhaseState.Positive:
                State.Value = ThreePhaseState.Negative;
                break;
            case ThreePhaseState.Negative:
                State.Value = ThreePhaseState.Off;
                break;
        }
    }

    private void ShowCurrentState()
    {
        // Keeping _state in step lets CycleState and ThreeState read the latest value.
        _state = State.Value;
        OffItems.gameObject.SetActive(State.Value == ThreePhaseState.Off);
        PositiveItems.gameObject.SetActive(State.Value == ThreePhaseState.Positive);
        NegativeItems.gameObject.SetActive(State.Value == ThreePhaseState.Negative);
    }
}
