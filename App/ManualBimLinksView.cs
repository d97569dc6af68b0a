/*
 * Backs the manual BIM links editor: it forwards clicks from its five buttons as events, exposes
 * the buttons' availability as flags and tracks a behaviour type kept in step with a dropdown.
 * SetMode switches between idle, where only Add shows, and editing, where Cancel, Delete, Accept
 * and the dropdown show. The type can change from either side: the setter writes the dropdown
 * text, and the dropdown's change handler writes the field.
 */
using Deets;
using System;
using Lorsania.Builder;
using UnityEngine;
using UnityEngine.UI;

public class ManualBimLinksView : MonoBehaviour, IManualBimLinksView
{
    private TaskIfcBehaviourType _behaviourType;

    [field: SerializeField] public Button AddButton { get; private set; }
    [field: SerializeField] public Button CancelButton { get; private set; }
    [field: SerializeField] public Button DeleteButton { get; private set; }
    [field: SerializeField] public Button AcceptButton { get; private set; }
    [field: SerializeField] public Button SelectButton { get; private set; }
    [field: SerializeField] public DropdownFieldView BehaviorTypeDropdown { get; private set; }
    [field: SerializeField] public Image AddEditLinkIcon { get; private set; }
    [field: SerializeField] public Sprite EditIcon { get; private set; }
    [field: SerializeField] public Sprite AddIcon { get; private set; }

    public TaskIfcBehaviourType BehaviourType
    {
        get => _behaviourType;
        // Setting the type shows the dropdown, even outside edit mode, and then updates its text
        // (a dropdown hidden before it woke binds its value when first shown).
        set
        {
            _behaviourType = value;
            BehaviorTypeDropdown.gameObject.SetActive(true);
            BehaviorTypeDropdown.DropdownField.SetValueText(value.ToString());
        }
    }

    /// <summary>
    /// CanSelect hides or shows the button, while CanAdd, CanDelete and CanAccept keep their
    /// buttons in place and only change whether they can be clicked.
    /// </summary>
    public bool CanSelect
    {
        get => SelectButton.gameObject.activeSelf;
        set => SelectButton.gameObject.SetActive(value);
    }
    public bool CanAdd
    {
        get => AddButton.interactable;
        set => AddButton.SetInteractable(value);
    }
    public bool CanDelete
    {
        get => DeleteButton.interactable;
        set => DeleteButton.SetInteractable(value);
    }
    public bool CanAccept
    {
        get => AcceptButton.interactable;
        set => AcceptButton.SetInteractable(value);
    }

    public event Action OnAdd = () => { };
    public event Action OnCancel = () => { };
    public event Action OnDelete = () => { };
    public event Action OnAccept = () => { };
    public event Action OnSelect = () => { };

    private void Awake()
    {
        // The add/edit icon is given the edit sprite once, on wake.
        AddEditLinkIcon.sprite = EditIcon;

        AddButton.onClick.AddListener(() => OnAdd());
        CancelButton.onClick.AddListener(() => OnCancel());
        DeleteButton.onClick.AddListener(() => OnDelete());
        AcceptButton.onClick.AddListener(() => OnAccept());
        SelectButton.onClick.AddListener(() => OnSelect());

        BehaviorTypeDropdown.Set(0, EnumNames<TaskIfcBehaviourType>.Names);
        // Maps dropdown index i to the enum value whose underlying number is i + 1, e.g. index 0
        // gives 1 and index 2 gives 3; it writes the field directly, so the dropdown text is not
        // rewritten.
        BehaviorTypeDropdown.Eventful.OnValueChangedTo += (index) =>
        {
            _behaviourType = (TaskIfcBehaviourType)(index + 1);
        };
    }

    public void SetMode(bool isEditing)
    {
        AddButton.gameObject.SetActive(!isEditing);
        CancelButton.gameObject.SetActive(isEditing);
        DeleteButton.gameObject.SetActive(isEditing);
        AcceptButton.gameObject.SetActive(isEditing);
        // Leaving edit mode hides the dropdown, but setting BehaviourType afterwards shows it
        // again.
        BehaviorTypeDropdown.gameObject.SetActive(isEditing);
    }
}
