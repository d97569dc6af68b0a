/*
 * Holds the scene filter preferences as eventful values stored in LocalPrefs under keys that share
 * one prefix. The constructor builds three editor field objects from the current values and wires
 * them so that user edits write back into those values. A change to unlinked elements, conflict
 * state, condition or condition value raises OnConditionsChanged. LinkedElements and Enabled4D do
 * not raise it.
 */
using Deets;

public class SceneFilterSettings : ISceneFilterSettings, IItemData
{
    private const string PrefKeyPrefix = "SceneFilterSettings.";
    /// <summary>
    /// Upper bound of the task-count field. The constructor passes 0 as its lower bound.
    /// </summary>
    private const int MaxLinkedElements = 99;
    
    /// <summary>
    /// Starts as an empty handler so that raising it with no subscribers does nothing.
    /// </summary>
    public event System.Action OnConditionsChanged = () => { };
    
    [field: DisplayName("Show Unlinked Elements")]
    public EventfulValue<bool> UnlinkedElements { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + "Show Unlinked Elements", defaultValue: true);
    [field: DisplayName("Show Linked Elements")]
    public EventfulValue<bool> LinkedElements { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + "Show Linked Elements", defaultValue: true);
    
    [field: HideField]
    public EventfulValue<ElementConflictState> ElementConflictState { get; } = LocalPrefs.Enum<ElementConflictState>.Get(PrefKeyPrefix + nameof(ElementConflictState), global::ElementConflictState.Any);
    [field: HideField]
    public EventfulValue<Deets.Condition> Condition { get; } = LocalPrefs.Enum<Deets.Condition>.Get(PrefKeyPrefix + nameof(Condition), Deets.Condition.GreaterThan);
    [field: HideField]
    public EventfulValue<int> ConditionValue { get; } = LocalPrefs.Int.Get(PrefKeyPrefix + nameof(ConditionValue), defaultValue: 0);
    [field: HideField]
    public EventfulValue<bool> Enabled4D { get; } = LocalPrefs.Bool.Get(PrefKeyPrefix + nameof(Enabled4D), false);
    
    [DisplayName("Conflict State")]
    private readonly TabbedToggleFieldData ConflictState;
    [DisplayName("Linked To Task Amount")]
    private readonly ConditionFieldViewData ConditionField;
    [DisplayName("Apply 4D BIM Linked")]
    private readonly BinaryToggleFieldData ActiveField;

    public SceneFilterSettings()
    {
        ConflictState = new TabbedToggleFieldData((int)ElementConflictState.Value, EnumNames<ElementConflictState>.Names);
        // The selected tab index is cast straight to the enum, so the tab order must match the
        // order of EnumNames.
        ConflictState.Value.OnValueChangedTo += index => ElementConflictState.SetValue((ElementConflictState)index);
        
        ConditionField = new ConditionFieldViewData((Deets.Condition)Condition, ConditionValue, 0, MaxLinkedElements);
        // A single edit to the field sets both the condition and its value, and each of these
        // raises OnConditionsChanged.
        ConditionField.ConditionValue.OnValueChangedTo += cv =>
        {
            Condition.SetValue(cv.Condition);
            ConditionValue.SetValue(cv.Value);
        };
        
        ActiveField = new BinaryToggleFieldData(Enabled4D);
        ActiveField.Value.OnValueChangedTo +=  value => Enabled4D.SetValue(value.Value);
        
        UnlinkedElements.OnValueChanged += InvokeOnConditionsChanged;
        ElementConflictState.OnValueChanged += InvokeOnConditionsChanged;
        Condition.OnValueChanged += InvokeOnConditionsChanged;
        ConditionValue.OnValueChanged += InvokeOnConditionsChanged;
    }

    private void InvokeOnConditionsChanged()
    {
        OnConditionsChanged();
    }
}
