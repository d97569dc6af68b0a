/*
 * Drives a search set editor view and keeps the clauses it shows as data. Filter loads the
 * available properties, fills the view from an existing set or starts empty, and wires the
 * behaviour type dropdown. Each condition row in either group maps to a PropertySearchClause in
 * GroupConditionDatas. Row events edit that clause, and each edit rebuilds BuiltSearchSet and
 * raises OnUpdate when the set is valid. The view's apply click raises OnApply the same way, while
 * reset and remove clicks are forwarded only after an existing set has been shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Deets;
using UnityEngine;

public class SearchSetEditorController : ISearchSetEditorController
{
  private readonly ISearchSetEditor View;
  private readonly ISearchSetEditorGroup AllOfThese;
  private readonly ISearchSetEditorGroup AnyOfThese;

  public PropertySearchSet BuiltSearchSet { get; private set; }

  private string[] _operationOptions;
  private IBimPropertiesHandler _bimPropertiesHandler;
  private IQualifiedProperty[] _qualifiedProperties;
  private string[] _propertyNames;
  private string[] _propertyValues;
  private AnyOfTheseMode _andOrOr;
  private PropertySearchSet _propertySearchSet;

  public event Action<PropertySearchSet> OnApply = delegate { };
  public event Action<PropertySearchSet> OnUpdate = delegate { };
  public event Action OnRemove = delegate { };
  public event Action OnReset = delegate { };
  public event Action OnCancel = delegate { };
  public event Action OnDisposed = delegate { };
  public event Action<TaskIfcBehaviourType> OnBehaviourType = delegate { };

  /// <summary>
  /// Holds one clause per row for each group, keyed by the row object so the row's events can find
  /// and update their clause. The constructor creates both group entries, and later calls only
  /// empty them.
  /// </summary>
  private readonly Dictionary<ISearchSetEditorGroup, Dictionary<ISearchSetEditorItem, PropertySearchClause>> GroupConditionDatas = new Dictionary<ISearchSetEditorGroup, Dictionary<ISearchSetEditorItem, PropertySearchClause>>();

  public SearchSetEditorController(ISearchSetEditor filterView)
  {
    View = filterView;
    View.OnApply += OnViewApply;
    View.OnOperationChanged += OnAndOrOr;
    View.OnCancel += OnViewCancel;

    AllOfThese = View.TopFilterGroup;
    AllOfThese.OnAddItem += OnAddCondition;
    GroupConditionDatas.Add(AllOfThese, new Dictionary<ISearchSetEditorItem, PropertySearchClause>());

    AnyOfThese = View.BottomFilterGroup;
    AnyOfThese.OnAddItem += OnAddCondition;
    GroupConditionDatas.Add(AnyOfThese, new Dictionary<ISearchSetEditorItem, PropertySearchClause>());
  }

  public void Dispose()
  {
    OnDisposed.Invoke();
  }

  public void Filter(IBimPropertiesHandler bimPropertiesHandler, string[] operationOptions, TaskIfcBehaviourType behaviourType, PropertySearchSet propertySeachSet)
  {
    // Rows and clause data are cleared first, so an early return below leaves an empty editor.
    Clear();

    _bimPropertiesHandler = bimPropertiesHandler;
    if (_bimPropertiesHandler is null) 
      return;

    _qualifiedProperties = _bimPropertiesHandler.GetQualifiedProperties();
    if (_qualifiedProperties is null || _qualifiedProperties.Length < 1) 
      return;

    // Orders by Count descending, then by Name ascending; for example A(3), B(5), C(5) becomes
    // B(5), C(5), A(3).
    Array.Sort(_qualifiedProperties, (IQualifiedProperty x, IQualifiedProperty y) =>
    {
      int countComparison = x.Count.CompareTo(y.Count);
      if (countComparison != 0) 
        return -countComparison;
      return x.Name.CompareTo(y.Name);
    });

    // ConvertAll keeps the sorted order, so a dropdown index also indexes _qualifiedProperties; B
    // with Count 5 shows as "B (5)".
    _propertyNames = Array.ConvertAll(_qualifiedProperties, qp => $"{qp.Name} ({qp.Count})");
    _operationOptions = operationOptions;
    if (propertySeachSet != default)
    {
      _propertySearchSet = propertySeachSet;
      ShowPropertySearchSet();
    }
    else
    {
      // With no set given, the editor starts empty and takes its mode from a default set.
      _propertySearchSet = default;
      _andOrOr = _propertySearchSet.anyOfTheseMode;
      View.Show(_andOrOr);
    }
    // Overwrites the set that ViewUpdate built, so BuiltSearchSet starts out as the set passed in.
    BuiltSearchSet = propertySeachSet;
    
    View.BehaviorTypeDropdown.Set(behaviourType.ToString(), EnumNames<TaskIfcBehaviourType>.Names);
    // Maps the chosen index back to an enum value through EnumNames and forwards it.
    View.BehaviorTypeDropdown.Eventful.OnValueChangedTo += (index) =>
    {
      EnumNames<TaskIfcBehaviourType>.Values.TryGet(index, out var parsed);
      OnBehaviourType?.Invoke(parsed);
    };
    
    // Runs after ShowPropertySearchSet, so the reset button that CanReset enabled is disabled
    // again until SetRefreshButtonInteractable is called.
    SetSaveButtonInteractable(false);
    SetRefreshButtonInteractable(false);
  }

  /// <summary>
  /// Rebuilds the rows from _propertySearchSet. It sets the mode, adds one row per clause in each
  /// group, installs the reset and remove handlers and recomputes BuiltSearchSet. Filter must
  /// already have loaded _qualifiedProperties and _propertyNames.
  /// </summary>
  private void ShowPropertySearchSet()
  {
    _andOrOr = _propertySearchSet.anyOfTheseMode;
    View.Show(_andOrOr);

    PropertySearchClause[] andOfThese = _propertySearchSet.allOfThese;
    if (andOfThese != null)
    {
      for (int i = 0; i < andOfThese.Length; i++)
      {
        ShowCondition(AllOfThese, andOfThese[i]);
      }
    }

    PropertySearchClause[] orOfThese = _propertySearchSet.anyOfThese;
    if (orOfThese != null)
    {
      for (int i = 0; i < orOfThese.Length; i++)
      {
        ShowCondition(AnyOfThese, orOfThese[i]);
      }
    }

    // Reset and remove become available only when an existing set is shown.
    View.CanReset(OnResetView);
    View.CanRemove(RemoveFilter);
    ViewUpdate();
  }

  public void SetSaveButtonInteractable(bool isInteractable)
  {
    View.SetSaveButtonInteractable(isInteractable);
  }

  public void SetRefreshButtonInteractable(bool isInteractable)
  {
    // Reset stays disabled while no existing set is loaded, whatever the caller asks.
    View.SetRefreshButtonInteractable(isInteractable && _propertySearchSet != default);
  }


  public void ResetView()
  {
    Clear();
    ShowPropertySearchSet();
  }

  private void OnResetView()
  {
    OnReset();
  }

  private void RemoveFilter()
  {
    OnRemove();
  }

  private void ShowCondition(ISearchSetEditorGroup view, PropertySearchClause propertySearchClause)
  {
    ISearchSetEditorItem condition = view.AddItem(true);

    string propertyDisplayValue = string.Empty;
    // Matching ignores case. With no match, the property dropdown selects an empty string and the
    // value list is empty, because GetPropertyValues(-1) returns no values.
    int propIndex = Array.FindIndex(_qualifiedProperties, qp => qp.Name.Equals(propertySearchClause.PropertyName, StringComparison.OrdinalIgnoreCase));
    if (propIndex >= 0)
    {
      propertyDisplayValue = _propertyNames[propIndex];
    }
    condition.SetPropertyOptions(_propertyNames, propertyDisplayValue);

    condition.SetOperatorOptions(_operationOptions, propertySearchClause.Operator);

    _propertyValues = GetPropertyValues(propIndex);
    condition.SetValueOptions(_propertyValues, propertySearchClause.PropertyValue);

    condition.OnPropertyChanged += (value, index) => OnConditionPropertyChanged(view, condition, value, index);
    condition.OnOperatorChanged += (value, index) => OnConditionOperatorChanged(view, condition, value, index);
    condition.OnValueChanged += (value, index) => OnConditionValueChanged(view, condition, value, index);
    condition.OnRemove += () => OnConditionRemove(view, condition);

    // The clause is stored as given. Unlike OnAddCondition, this does not call ViewUpdate;
    // ShowPropertySearchSet calls it once after all rows are added.
    GroupConditionDatas[view].Add(condition, propertySearchClause);
  }


  /// <summary>
  /// Collects the distinct values of the property at index and sorts them with the default string
  /// comparer; for example b, a, b gives a, b. A negative index gives an empty array.
  /// </summary>
  private string[] GetPropertyValues(int index)
  {
    if (index < 0) 
      return new string[0];

    EntityAttributeValue[] attributes = _bimPropertiesHandler.GetAttributeValuesByQualifiedProperty(_qualifiedProperties[index]);
    HashSet<string> set = new HashSet<string>();
    for (int i = 0; i < attributes.Length; i++)
    {
      set.Add(attributes[i].Value);
    }

    string[] values = set.ToArray();
    Array.Sort(values);
    return values;
  }

  private void OnAddCondition(ISearchSetEditorGroup view)
  {
    ISearchSetEditorItem condition = view.AddItem(true);
    // The row starts with a placeholder property and the first operator, so _operationOptions must
    // hold at least one entry.
    condition.SetPropertyOptions(_propertyNames, "Choose Property...");
    condition.SetOperatorOptions(_operationOptions, _operationOptions[0]);

    condition.OnPropertyChanged += (value, index) => OnConditionPropertyChanged(view, condition, value, index);
    condition.OnOperatorChanged += (value, index) => OnConditionOperatorChanged(view, condition, value, index);
    condition.OnValueChanged += (value, index) => OnConditionValueChanged(view, condition, value, index);
    condition.OnRemove += () => OnConditionRemove(view, condition);

    // The new clause carries only the operator until the row reports a property and a value.
    GroupConditionDatas[view].Add(condition, new PropertySearchClause() { Operator = _operationOptions[0] });

    ViewUpdate();
  }

  private void OnConditionPropertyChanged(ISearchSetEditorGroup view, ISearchSetEditorItem condition, string value, int index)
  {
    string propertyName = null;
    // Index -1 means no property: a null name is stored and the value list stays empty.
    if (index > -1)
    {
      propertyName = _qualifiedProperties[index].Name;
    }
    // The value is cleared because values from the previous property need not exist for the new
    // one.
    SetDataProperty(view, condition, (ref PropertySearchClause data) => { data.PropertyName = propertyName; data.PropertyValue = null; });

    _propertyValues = GetPropertyValues(index);
    condition.SetValueOptions(_propertyValues, null);

    ViewUpdate();
  }

  private void OnConditionOperatorChanged(ISearchSetEditorGroup view, ISearchSetEditorItem condition, string value, int index)
  {
    SetDataProperty(view, condition, (ref PropertySearchClause data) => data.Operator = value);

    ViewUpdate();
  }

  private void OnConditionValueChanged(ISearchSetEditorGroup view, ISearchSetEditorItem condition, string value, int index)
  {
    SetDataProperty(view, condition, (ref PropertySearchClause data) => data.PropertyValue = value);

    ViewUpdate();
  }

  /// <summary>
  /// PropertySearchClause is a struct, so the dictionary yields a copy. The copy is changed through
  /// the ref delegate and then written back; without the write-back the edit would be lost.
  /// </summary>
  private void SetDataProperty(ISearchSetEditorGroup view, ISearchSetEditorItem condition, StructModifier<PropertySearchClause> setter)
  {
    PropertySearchClause data = GroupConditionDatas[view][condition];
    setter(ref data);
    GroupConditionDatas[view][condition] = data;
  }
  delegate void StructModifier<T>(ref T data) where T : struct;


  private void OnConditionRemove(ISearchSetEditorGroup view, ISearchSetEditorItem condition)
  {
    view.RemoveItem(condition);
    GroupConditionDatas[view].Remove(condition);

    ViewUpdate();
  }

  /// <summary>
  /// Only the rows and clause lists are emptied; the two group keys stay in GroupConditionDatas.
  /// </summary>
  private void Clear()
  {
    View.Clear();
    GroupConditionDatas[AllOfThese].Clear();
    GroupConditionDatas[AnyOfThese].Clear();
  }

  /// <summary>
  /// An invalid set still replaces BuiltSearchSet but raises no OnUpdate.
  /// </summary>
  private void ViewUpdate()
  {
    BuiltSearchSet = BuildSearchSet();
    if (BuiltSearchSet.Valid())
    {
      OnUpdate(BuiltSearchSet);
    }
  }

  private void OnViewApply()
  {
    BuiltSearchSet = BuildSearchSet();
    if (BuiltSearchSet.Valid())
    {
      OnApply(BuiltSearchSet);
    }
  }

  private void OnViewCancel()
  {
    OnCancel();
  }

  private void OnAndOrOr(AnyOfTheseMode andOrOr)
  {
    _andOrOr = andOrOr;
    ViewUpdate();
  }

  /// <summary>
  /// Copies each group's clauses into a new array sized to its count, in dictionary enumeration
  /// order. An empty group gives an empty array, not null.
  /// </summary>
  private PropertySearchSet BuildSearchSet()
  {
    PropertySearchSet set = new PropertySearchSet();
    set.anyOfTheseMode = _andOrOr;
    Dictionary<ISearchSetEditorItem, PropertySearchClause> andOfThese = GroupConditionDatas[AllOfThese];
    set.allOfThese = new PropertySearchClause[andOfThese.Count];
    Dictionary<ISearchSetEditorItem, PropertySearchClause> orOfThese = GroupConditionDatas[AnyOfThese];
    set.anyOfThese = new PropertySearchClause[orOfThese.Count];
    int i = 0;
    foreach (KeyValuePair<ISearchSetEditorItem, PropertySearchClause> item in andOfThese)
    {
      set.allOfThese[i++] = item.Value;
    }
    i = 0;
    foreach (KeyValuePair<ISearchSetEditorItem, PropertySearchClause> item in orOfThese)
    {
      set.anyOfThese[i++] = item.Value;
    }
    return set;
  }
}
