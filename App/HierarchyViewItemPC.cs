/*
 * Displays one hierarchy node as a row in a recycling list and turns its button and toggle presses
 * into calls on the shared IHierarchyViewItemEvents. Awake wires every control once; each listener
 * reads Node when it fires, so a reused row always reports the node set by the latest Initialize
 * call. Initialize first hides every optional control and then shows only those that suit the
 * node: loading, failed, or loaded, and root or not. The two drop zones listen to the static drag
 * start and end events, so they are enabled only while another root row is being dragged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class HierarchyViewItemPC : RecyclingListViewItem
{
    /// <summary>
    /// Left padding per indent level, so a node at IndentLevel 3 gets 3 * 8 = 24.
    /// </summary>
    public const int IndentStep = 8;

    [field: SerializeField] public TMP_Text Name { get; private set; } = null;

    [field: Header("Buttons")]
    [field: SerializeField] public Button DeleteButton { get; private set; } = null;
    [field: SerializeField] public Button ReloadButton { get; private set; } = null;

    [field: Header("Toggles")]
    [field: SerializeField] public TBToggle ExpansionToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle VisibilityToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle SelectionToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle TerrainCuttingToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle CustomHierarchyToggle { get; private set; } = null;
    [field: SerializeField] public TBToggle OpacityToggle { get; private set; } = null;

    [field: Header("Images")]
    [field: SerializeField] public GameObject LoadingImage { get; private set; } = null;
    [field: SerializeField] public GameObject FailedImage { get; private set; } = null;

    [field: Header("Drag and Drop")]
    [field: SerializeField] public HierarchyViewItemDropZoneHandlerPC UpperDropzone { get; private set; } = null;
    [field: SerializeField] public HierarchyViewItemDropZoneHandlerPC LowerDropzone { get; private set; } = null;

    [field: Header("Content Container")]
    [field: SerializeField] public HorizontalLayoutGroup LayoutGroup { get; private set; } = null;
    [field: SerializeField] public HorizontalLayoutGroup ContentContainerLayoutGroup { get; private set; } = null;

    [field: Header("Opacity Visual")]
    [field: SerializeField] public Slider OpacitySlider { get; private set; } = null;

    public HierarchyNode Node { get; private set; } = null;

    /// <summary>
    /// Gate passed to FeatureEnforcer for the delete button and the terrain cutting toggle at the
    /// end of Initialize.
    /// </summary>
    private Feature Feature => Features.BIM;

    #region Mono

    /// <summary>
    /// The new toggle values are ignored; each event gets only the node, and most controls forward
    /// it only when Node is a HierarchyParentNode.
    /// </summary>
    protected virtual void Awake()
    {
        // Retrieve dependencies manually on awake instead of having to inject onto every instance loaded. 
        IHierarchyViewItemEvents events = Injector.Resolve<IHierarchyViewItemEvents>();

        DeleteButton.onClick.AddListener(() =>
        {
            if (Node is HierarchyParentNode root)
            {
                events.DeleteClicked(root);
            }
        });
        ReloadButton.onClick.AddListener(() =>
        {
            if (Node is HierarchyParentNode root)
            {
                events.ReloadClicked(root);
            }
        });
        ExpansionToggle.onValueChanged.AddListener(_ =>
        {
            if (Node is HierarchyParentNode parent)
            {
                events.ExpansionClicked(parent);
            }
        });
        // Selection and visibility forward any node, child nodes included, and pass Node as it
        // stands.
        SelectionToggle.onValueChanged.AddListener(_ => events.SelectionClicked(Node));
        VisibilityToggle.onValueChanged.AddListener(_ => events.VisbilityClicked(Node));
        TerrainCuttingToggle.onValueChanged.AddListener(val =>
        {
            // Terrain cutting is forwarded only for parents that can cut, even if the toggle is
            // shown.
            if (Node is HierarchyParentNode root && root.CanTerrainCut)
            {
                events.TerrainCuttingClicked(root);
            }
        });
        CustomHierarchyToggle.onValueChanged.AddListener(val =>
        {
            if (Node is HierarchyParentNode root)
            {
                events.CustomHierarchyClicked(root);
            }
        });
        OpacityToggle.onValueChanged.AddListener(val =>
        {
            if (Node is HierarchyParentNode root)
            {
                events.OpacityClicked(root);
            }
        });
    }

    private void Start()
    {
        // The drag events are static, so every live row hears every drag; OnDestroy removes the
        // matching handlers.
        ReorderDragHandler<HierarchyViewItemPC>.OnDragStart += OnDragStart;
        ReorderDragHandler<HierarchyViewItemPC>.OnDragEnd += OnDragEnd;
    }

    private void OnDestroy()
    {
        ReorderDragHandler<HierarchyViewItemPC>.OnDragStart -= OnDragStart;
        ReorderDragHandler<HierarchyViewItemPC>.OnDragEnd -= OnDragEnd;
    }

    /// <summary>
    /// Both rows must hold roots and must be different nodes, so child rows and the dragged row
    /// itself never open their drop zones.
    /// </summary>
    private void OnDragStart(HierarchyViewItemPC otherView)
    {
        // Only works with root nodes as objects are rooted in the BIM files
        if (otherView.Node is HierarchyParentNode { IsRoot: true } _ && Node is HierarchyParentNode parent && parent.IsRoot && parent != otherView.Node)
        {
            // View is not the same, nor is it not a child (part of the same recyclingview list) hiearchy
            // This means here you are indeed trying to drag a root object
            UpperDropzone.IsEnabled = true;
            LowerDropzone.IsEnabled = true;
        }
    }

    /// <summary>
    /// Closes the zones on every drag end, whichever row was dragged.
    /// </summary>
    private void OnDragEnd(Vector3 a, PointerEventData b, HierarchyViewItemPC c)
    {
        UpperDropzone.IsEnabled = false;
        LowerDropzone.IsEnabled = false;
    }

    #endregion

    /// <summary>
    /// Must run each time the row is bound to a node, because the row may still show controls from
    /// the node it held before.
    /// </summary>
    public void Initialize(HierarchyNode node)
    {
        Node = node;

        Name.text = node.name;
        DeleteButton.gameObject.SetActive(false);
        ReloadButton.gameObject.SetActive(false);
        CustomHierarchyToggle.gameObject.SetActive(false);

        ExpansionToggle.gameObject.SetActive(false);
        VisibilityToggle.gameObject.SetActive(false);
        TerrainCuttingToggle.gameObject.SetActive(false);
        OpacityToggle.gameObject.SetActive(false);
        OpacitySlider.gameObject.SetActive(false);

        LoadingImage.SetActive(false);
        FailedImage.SetActive(false);

        // Indent padding
        LayoutGroup.padding.left = Node.IndentLevel * IndentStep;

        // Content padding
        ContentContainerLayoutGroup.padding.left = 10;

        // Set the selection toggles
        SelectionToggle.SetIsOnWithoutNotify(node.IsSelected);

        // The three parent states are exclusive: loading shows only the loading image, failed
        // shows the failed image with delete and reload, and loaded shows the regular controls.
        if (node is HierarchyParentNode parent)
        {
            if (parent.isObjectLoading)
            {
                LoadingImage.SetActive(true);
                DeleteButton.gameObject.SetActive(false); // don't allow an object to be deleted as it has not finished loading
            }
            else if (parent.failedToLoad)
            {
                FailedImage.SetActive(true);
                DeleteButton.gameObject.SetActive(true);
                ReloadButton.gameObject.SetActive(true);
            }
            else
            {
                // Childless resources get no expansion toggle, no child count and no custom
                // hierarchy toggle, and their content padding stays at 10 instead of 2.
                if(!parent.isChildlessResource)
                {
                    // Expansion and children count
                    ExpansionToggle.gameObject.SetActive(true);
                    ExpansionToggle.SetIsOnWithoutNotify(parent.areChildNodesExpanded);
                    ContentContainerLayoutGroup.padding.left = 2; // space for expansion toggle

                    // A parent named Walls with ChildCountRecursive 12 shows as "Walls (12)".
                    Name.text = $"{parent.name} ({parent.ChildCountRecursive})";

                    // Show a custom hierarchy toggle only on root/distinct projectObjects
                    if (parent.IsRoot)
                    {
                        CustomHierarchyToggle.gameObject.SetActive(true);
                        CustomHierarchyToggle.SetIsOnWithoutNotify(parent.HasCustomHierarchy);
                    }
                }
                // Delete and opacity are shown on every loaded root, childless or not.
                if (parent.IsRoot)
                {
                    DeleteButton.gameObject.SetActive(true);
                    OpacityToggle.gameObject.SetActive(true); // need to show it as its used to trigger the model opacity slider window
                    // The toggle only opens the opacity slider window, so it always starts off and
                    // carries no opacity value itself.
                    OpacityToggle.SetIsOnWithoutNotify(false); // always start off as it is used to prompt the opacity slider window
                }

                // Visibility
                VisibilityToggle.gameObject.SetActive(true);
                // The toggle mirrors isObjectHidden, so a toggle that is on means the node is
                // hidden.
                VisibilityToggle.SetIsOnWithoutNotify(node.isObjectHidden);

                // Terrain cutting
                TerrainCuttingToggle.gameObject.SetActive(parent.CanTerrainCut);
                TerrainCuttingToggle.SetIsOnWithoutNotify(parent.IsTerrainCutting);
            }
        }
        else
        {
            // Visibility
            VisibilityToggle.gameObject.SetActive(true);
            VisibilityToggle.SetIsOnWithoutNotify(node.isObjectHidden);
        }

        // These run after all the state-based show and hide calls, so the enforcer gets the final
        // word on both controls.
        FeatureEnforcer.Enforce(Feature, DeleteButton);
        FeatureEnforcer.Enforce(Feature, TerrainCuttingToggle);
    }
}
