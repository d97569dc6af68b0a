/*
 * One row of a recycling list that shows a ProgrammeNode: name, id and date labels, an expansion
 * toggle, a visibility toggle, a selection button and a rename button. Awake wires each control to
 * one of four events once. Initialize runs each time a node is bound to the row: it replaces the
 * event delegates with the given callbacks and resets every control. Because of this, a recycled
 * row keeps no handlers or visual state from its previous node.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ProgrammeViewItem : RecyclingListViewItem
{
    /// <summary>
    /// Left padding per indent level, for example level 3 gives 24.
    /// </summary>
    public const int IndentStep = 8;

    [field: Header("Texts")]
    [field: SerializeField] public TBInputLabel NameInput { get; private set; }
    [field: SerializeField] public TBInputLabel Id { get; private set; }
    [field: SerializeField] public TBInputLabel Date { get; private set; }
    [field: SerializeField] public GameObject RightLabels { get; private set; }
    [field: SerializeField] public GameObject IDContent { get; private set; }
    [field: SerializeField] public GameObject DateContent { get; private set; }

    [field: Header("Buttons")]
    [field: SerializeField] public Button SelectionButton { get; private set; }
    [field: SerializeField] public Button EditNameButton { get; private set; }

    [field: Header("Toggles")]
    [field: SerializeField] public TBToggle ExpansionToggle { get; private set; }
    [field: SerializeField] public TBToggle VisibilityToggle { get; private set; }

    [field: Header("Content Container")]
    [field: SerializeField] public HorizontalLayoutGroup LayoutGroup { get; private set; }
    [field: SerializeField] public HorizontalLayoutGroup ContentContainerLayoutGroup { get; private set; }

    public ProgrammeNode Node { get; private set; }
    Feature Feature => Features.Programme;

    public event Action<ProgrammeParentNode> OnExpansionClicked = delegate { };
    public event Action<ProgrammeNode> OnVisibilityClicked = delegate { };
    public event Action<ProgrammeNode> OnNodeSelected = delegate { };
    public event Action<ProgrammeNode, string> OnNodeRenamed = delegate { };

    /// <summary>
    /// The listeners raise the events through their current delegates, so the callbacks set in
    /// Initialize take effect without adding listeners again.
    /// </summary>
    protected virtual void Awake()
    {
        // The toggle's new value is ignored. Only parent nodes raise the event, and the receiver
        // decides whether to expand or collapse.
        ExpansionToggle.onValueChanged.AddListener(_ =>
        {
            if (Node is ProgrammeParentNode parentNode)
            {
                OnExpansionClicked(parentNode);
            }
        });

        // Ending an edit always returns the field to read-only. A rename is raised only when the
        // text differs from the node's name.
        NameInput.onEndEdit.AddListener(input =>
        {
            NameInput.readOnly = true;
            if (Node.Name != input)
            {
                OnNodeRenamed(Node, input);
            }
        });

        EditNameButton.onClick.AddListener((delegate
        {
            NameInput.readOnly = false;
            NameInput.EnableAndSelectInput();
        }));

        // Clicking any label submits SelectionButton, which invokes its onClick. A button made
        // non-interactable for a non-selectable node therefore ignores label clicks too.
        var baseEvent = new BaseEventData(EventSystem.current);
        NameInput.OnClicked += delegate { SelectionButton.OnSubmit(baseEvent); };
        Id.OnClicked += delegate { SelectionButton.OnSubmit(baseEvent); };
        Date.OnClicked += delegate { SelectionButton.OnSubmit(baseEvent); };

        SelectionButton.onClick.AddListener((delegate
        {
            OnNodeSelected(Node);
        }));

        VisibilityToggle.onValueChanged.AddListener(_ =>
        {
            OnVisibilityClicked(Node);
        });

        FeatureEnforcer.Enforce(Feature, EditNameButton);
        FeatureEnforcer.Enforce(Feature, VisibilityToggle);
    }

    public void Initialize(ProgrammeNode node, Action<ProgrammeParentNode> onExpansionClicked, Action<ProgrammeNode> onVisibilityClicked, Action<ProgrammeNode> onNodeSelected, Action<ProgrammeNode, string> onNodeRenamed)
    {
        Node = node;
        NameInput.text = node.Name;
        // Empty id or date text is stored as null. Whitespace-only dates count as empty.
        Id.text = string.IsNullOrEmpty(node.IdText) ? null : node.IdText;
        Date.text = string.IsNullOrWhiteSpace(node.DateText) ? null : node.DateText;
        // The right-hand labels are hidden when the node has neither an id nor a date.
        RightLabels.SetActive(!string.IsNullOrEmpty(Id.text) || !string.IsNullOrWhiteSpace(Date.text));
        IDContent.SetActive(!string.IsNullOrEmpty(node.IdText));
        DateContent.SetActive(!string.IsNullOrWhiteSpace(Date.text));
        EditNameButton.gameObject.SetActive(node.CanEditTaskName);
        NameInput.readOnly = true;

        OnExpansionClicked = onExpansionClicked;
        OnVisibilityClicked = onVisibilityClicked;
        OnNodeSelected = onNodeSelected;
        OnNodeRenamed = onNodeRenamed;

        // The toggle is hidden first and shown again below only for parents with children, because
        // rows are reused.
        ExpansionToggle.gameObject.SetActive(false);
        LayoutGroup.padding.left = Node.IndentLevel * IndentStep;

        SelectionButton.interactable = node.IsSelectable;

        VisibilityToggle.gameObject.SetActive(node.CanEditInclusion);
        // A toggle that is on means the node is excluded. SetIsOnWithoutNotify sets it without
        // raising OnVisibilityClicked while binding.
        VisibilityToggle.SetIsOnWithoutNotify(!node.IsIncluded);

        if (node is ProgrammeParentNode parentNode)
        {
            ExpansionToggle.gameObject.SetActive(parentNode.Children.Count > 0);
            ExpansionToggle.SetIsOnWithoutNotify(parentNode.AreChildNodesExpanded);
        }

        // The content gets less left padding when the expansion toggle is shown.
        ContentContainerLayoutGroup.padding.left = ExpansionToggle.gameObject.activeSelf ? 2 : 10;
    }

}
