/*
 * Serves as the search set editor panel: it holds two filter groups, a behaviour type dropdown,
 * delete/save/reset buttons and And/Or toggles, and turns their input into events for an injected
 * controller. Show sets the combine mode and locks reset and delete. CanReset and CanRemove later
 * unlock those two buttons and install the handler each one calls. Hide destroys the whole object,
 * and Clear empties both groups.
 */
using System;
using Deets;
using UnityEngine;
using UnityEngine.UI;
using WinDocky;
using Zenject;

public class SearchSetEditor : MonoBehaviour, ISearchSetEditor
{
  [field: Header("Filter Groups")]
  [field: SerializeField] public SearchSetEditorGroup TopFilterGroup { get; private set; }
  ISearchSetEditorGroup ISearchSetEditor.TopFilterGroup => TopFilterGroup;
  [field: SerializeField] public SearchSetEditorGroup BottomFilterGroup { get; private set; }
  ISearchSetEditorGroup ISearchSetEditor.BottomFilterGroup => BottomFilterGroup;

  [field: Header("Inputs")]
  [field: SerializeField] public DropdownFieldView BehaviorTypeDropdown { get; private set; }
  IDropdownFieldView ISearchSetEditor.BehaviorTypeDropdown => BehaviorTypeDropdown;
  [field: Header("Buttons")]
  [field: SerializeField] public Button DeleteFilterButton { get; private set; }
  [field: SerializeField] public Button SaveButton { get; private set; }
  [field: SerializeField] public Button ResetButton { get; private set; }

  [field: Header("Toggles")]
  [field: SerializeField] public Toggle AndToggle { get; private set; }
  [field: SerializeField] public Toggle OrToggle { get; private set; }

  [field: Header("Tab")]
  [field: SerializeField] public TabContent TabContent { get; private set; }

  [Inject] public ISearchSetEditorController Controller { get; set; }
  
  protected virtual void Awake()
  {
    // The lambdas read the event fields at click time, so handlers that CanRemove or CanReset
    // install later take effect without re-registering.
    DeleteFilterButton.onClick.AddListener(() => OnRemove());
    SaveButton.onClick.AddListener(() => OnApply());
    ResetButton.onClick.AddListener(() => OnReset());
    
    // Both toggles start off without raising events, so the first mode event comes from Show.
    AndToggle.SetIsOnWithoutNotify(false);
    OrToggle.SetIsOnWithoutNotify(false);

    // Both toggles report through one handler, and Or being on decides the mode. If neither is on,
    // the mode is And.
    AndToggle.onValueChanged.AddListener((isOn) => AndOrOrToggled());
    OrToggle.onValueChanged.AddListener((isOn) => AndOrOrToggled());
  }

  private void AndOrOrToggled()
  {
    OnOperationChanged(OrToggle.isOn ? AnyOfTheseMode.Or : AnyOfTheseMode.And);
  }

  public void Show(AnyOfTheseMode operation, params string[] filters)
  {
    switch (operation)
    {
      case AnyOfTheseMode.And:
        // Setting isOn with notification fires onValueChanged when the value changes, so showing a
        // mode also reports it through OnOperationChanged.
        AndToggle.isOn = true;
        break;
      case AnyOfTheseMode.Or:
        OrToggle.isOn = true;
        break;
      default:
        UtilityLogger.LogUnhandled(operation);
        break;
    }

    ResetButton.SetInteractable(false);
    DeleteFilterButton.SetInteractable(false);
  }

  public void Hide()
  {
    gameObject.Destroy();
  }

  public event Action OnRemove = delegate { };
  public event Action OnApply = delegate { };
  public event Action OnReset = delegate { };
  public event Action OnCancel = delegate { };
  public event Action<AnyOfTheseMode> OnOperationChanged = delegate { };

  public virtual void Cancel()
  {
    OnCancel();
  }

  public delegate void AndOrDelegate(bool or);

  public void Clear()
  {
    TopFilterGroup.Clear();
    BottomFilterGroup.Clear();
  }

  /// <summary>
  /// Assigning the event replaces any earlier subscribers, so only the given handler runs on a
  /// reset click.
  /// </summary>
  public void CanReset(Action onReset)
  {
    ResetButton.SetInteractable(true);
    OnReset = onReset;
  }

  /// <summary>
  /// Works like CanReset: enables the delete button and makes onRemove its sole handler.
  /// </summary>
  public void CanRemove(Action onRemove)
  {
    DeleteFilterButton.SetInteractable(true);
    OnRemove = onRemove;
  }

  /// <summary>
  /// Save and delete follow the same flag, and reset is left as it is.
  /// </summary>
  public void SetEditable(bool isEditable)
  {
    SaveButton.SetInteractable(isEditable);
    DeleteFilterButton.SetInteractable(isEditable);
  }

  public void SetSaveButtonInteractable(bool isInteractable)
  {
    SaveButton.SetInteractable(isInteractable);
  }

  public void SetRefreshButtonInteractable(bool isInteractable)
  {
    ResetButton.SetInteractable(isInteractable);
  }
}
