/*
 * A recycled list row that renders one hierarchy node and forwards button clicks to the shared
 * item-events service. Initialize first hides every optional control, then turns controls back on
 * according to the node's kind and state. Loading and failed parents return early with only
 * delete, or delete and reload. Expandable parents show their child count and an expansion toggle.
 * Roots add opacity and custom-hierarchy controls, and both parents and plain nodes show
 * visibility. Drop zones open on other root rows only while a root row is being dragged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HierarchyViewItem : RecyclingListViewItem
{
	/// <summary>
	/// Pixels of width removed for each indent level. For example, a node at level 2 narrows its
	/// content container by 20.
	/// </summary>
	public const int IndentStep = 10;

	[field: SerializeField] public TMP_Text Name { get; private set; }
	[field: SerializeField] [field: Header("Buttons")] public Button DeleteButton { get; private set; }
	[field: SerializeField] public Button ReloadButton { get; private set; }
	
	[field: SerializeField] [field: Header("Toggles")] public OnOffButton ExpansionToggle { get; private set; }
	[field: SerializeField] public OnOffButton VisibilityToggle { get; private set; }
	[field: SerializeField] public OnOffButton SelectionToggle { get; private set; }
	[field: SerializeField] public OnOffButton TerrainCuttingToggle { get; private set; }
	[field: SerializeField] public OnOffButton CustomHierarchyToggle { get; private set; }
	[field: SerializeField] public OnOffButton OpacityToggle { get; private set; }

	[field: SerializeField] [field: Header("Images")] public GameObject LoadingImage { get; private set; }
	[field: SerializeField] public GameObject FailedImage { get; private set; }

	[field: SerializeField] [field: Header("Drag and Drop")] public HierarchyViewItemDropZoneHandler UpperDropzone { get; private set; }
	[field: SerializeField] public HierarchyViewItemDropZoneHandler LowerDropzone { get; private set; }

	[field: SerializeField] [field: Header("Content Container")] public RectTransform ContentContainer { get; private set; }


	[field: SerializeField] [field: Header("Opacity Visual")] public Slider OpacitySlider { get; private set; }

	public HierarchyNode Node { get; private set; }
	private bool IsReadOnlyMode => false;
	

	protected virtual void Awake()
	{	
		// The listeners read Node when clicked, not when added, so a reused row always acts on the
		// node it last received in Initialize. Parent-only actions are ignored for plain nodes.
		IHierarchyViewItemEvents events = Injector.Resolve<IHierarchyViewItemEvents>();
		DeleteButton.onClick.AddListener(() => { if (Node is HierarchyParentNode parent) { events.DeleteClicked(parent);} });
		ReloadButton.onClick.AddListener(() => { if (Node is HierarchyParentNode parent) { events.ReloadClicked(parent);} });

		ExpansionToggle.onClick.AddListener(() => { if (Node is HierarchyParentNode parent) { events.ExpansionClicked(parent);} });
		SelectionToggle.onClick.AddListener(() => events.SelectionClicked(Node));
		VisibilityToggle.onClick.AddListener(() => events.VisbilityClicked(Node));
		// Terrain-cut clicks are also dropped if the node can't currently be cut, even when the
		// toggle is visible.
		TerrainCuttingToggle.onClick.AddListener(() => { if (Node is HierarchyParentNode parent && parent.CanTerrainCut) { events.TerrainCuttingClicked(parent);} });
		CustomHierarchyToggle.onClick.AddListener(() => { if (Node is HierarchyParentNode parent) { events.CustomHierarchyClicked(parent);} });
		OpacityToggle.onClick.AddListener(() => { if (Node is HierarchyParentNode parent) { events.OpacityClicked(parent);} });

	}

	private void Start()
	{
		// The drag events are static, so the matching unsubscription in OnDestroy keeps destroyed
		// rows from being called.
		ReorderDragHandler<HierarchyViewItem>.OnDragStart += OnDragStart;
		ReorderDragHandler<HierarchyViewItem>.OnDragEnd += OnDragEnd;
	}

	private void OnDestroy()
	{
		ReorderDragHandler<HierarchyViewItem>.OnDragStart -= OnDragStart;
		ReorderDragHandler<HierarchyViewItem>.OnDragEnd -= OnDragEnd;
	}

	private void OnDragStart(HierarchyViewItem otherView)
	{
		// Zones open only when both the dragged row and this row are distinct root parents, so
		// roots can be dropped only next to other roots and never onto themselves.
		if (otherView.Node is HierarchyParentNode otherNode
			&& otherNode.IsRoot
			&& Node is HierarchyParentNode node
			&& node.IsRoot
			&& node != otherNode)
		{
			UpperDropzone.IsEnabled = true;
			LowerDropzone.IsEnabled = true;
		}
	}

	private void OnDragEnd(Vector3 position, UnityEngine.EventSystems.PointerEventData pointer, HierarchyViewItem otherView)
	{
		// Every row closes its zones when any drag ends, whether or not they were opened.
		UpperDropzone.IsEnabled = false;
		LowerDropzone.IsEnabled = false;
	}

	public void Initialize(HierarchyNode node)
	{
		Node = node;
		Name.text = node.name;

		// Resetting every control first matters because rows are reused; otherwise controls from
		// the previous node would stay visible.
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

		// A negative width delta shrinks the container from its anchored width. For example,
		// IndentLevel 3 gives an x delta of -30.
		ContentContainer.sizeDelta = new Vector2(-Node.IndentLevel * IndentStep, ContentContainer.sizeDelta.y);

		SelectionToggle.IsOn = node.IsSelected;
		SelectionToggle.Button.interactable = true;

		if (node is HierarchyParentNode parent)
		{
			// While loading, only delete stays available and selection is locked; returning here
			// skips the visibility, opacity and terrain controls.
			if (parent.isObjectLoading)
			{
				LoadingImage.SetActive(true);
				DeleteButton.gameObject.SetActive(!IsReadOnlyMode);
				SelectionToggle.Button.interactable = false;
				return;
			}

			// A failed load additionally offers reload, and it also returns before any other
			// controls are enabled.
			if (parent.failedToLoad)
			{
				FailedImage.SetActive(true);
				DeleteButton.gameObject.SetActive(!IsReadOnlyMode);
				ReloadButton.gameObject.SetActive(true);
				SelectionToggle.Button.interactable = false;
				return;
			}

			if (!parent.isChildlessResource)
			{
				ExpansionToggle.gameObject.SetActive(true);
				ExpansionToggle.IsOn = parent.areChildNodesExpanded;
				// Shows the recursive total, e.g. a parent named "Site" with 12 descendants reads
				// "Site (12)".
				Name.text = $"{parent.name} ({parent.ChildCountRecursive})";

				if (parent.IsRoot)
				{
					CustomHierarchyToggle.gameObject.SetActive(true);
					CustomHierarchyToggle.IsOn = parent.HasCustomHierarchy;
				}
			}

			// Opacity controls appear on every root, including childless resources. The toggle
			// always starts in the off state, while the slider restores the node's stored value.
			if (parent.IsRoot)
			{
				OpacitySlider.gameObject.SetActive(true);
				OpacitySlider.value = parent.currentOpacityValue;
				OpacityToggle.gameObject.SetActive(true);
				OpacityToggle.IsOn = false;
			}

			VisibilityToggle.gameObject.SetActive(true);
			VisibilityToggle.IsOn = node.isObjectHidden;

			TerrainCuttingToggle.gameObject.SetActive(parent.CanTerrainCut && !IsReadOnlyMode);
			TerrainCuttingToggle.IsOn = parent.IsTerrainCutting;
			
		}
		else
		{
			VisibilityToggle.gameObject.SetActive(true);
			VisibilityToggle.IsOn = node.isObjectHidden;
		}
	}
}
