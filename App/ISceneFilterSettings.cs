/*
 * Holds the scene filter menu's state as observable values, with string constants for field names,
 * and raises an event when conditions change.
 */
using System;
using VALVIDEX.Controller;
using TELSANIA.Resources;
using Deets;

/// <summary>
/// Scene Filter menu state
/// </summary>
public interface ISceneFilterSettings : IItemData
{
    /// <summary>
    /// Interface constants are compiled into every caller, so a caller built separately keeps the
    /// old text until it is rebuilt.
    /// </summary>
    public const string UnlinkedElementsFieldName = "Show Unlinked Elements";
    public const string LinkedElementsFieldName = "Show Linked Elements";
    public const string ConflictStateFieldName = "Conflict State";
    /// <summary>
    /// No constant here names ConditionValue on its own.
    /// </summary>
    public const string ConditionFieldName = "Linked To Task Amount";
    public const string Enabled4DFieldName = "Apply 4D BIM Linked";
    event Action OnConditionsChanged;
    EventfulValue<bool> UnlinkedElements { get; }
    EventfulValue<bool> LinkedElements { get; }
    EventfulValue<Deets.Condition> Condition { get; }
    /// <summary>
    /// An int that goes with the Condition value above.
    /// </summary>
    EventfulValue<int> ConditionValue { get; }
    EventfulValue<ElementConflictState> ElementConflictState { get; }
    EventfulValue<bool> Enabled4D { get; }
}
