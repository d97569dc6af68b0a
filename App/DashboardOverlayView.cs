/*
 * Displays the active dashboard items as instantiated item views ordered like AllItems, and is
 * visible only while both CanShowOverlay and ShowOverlay are true. It can move its parent rect
 * onto the scene overlay canvas and scale it to a target height, then move it back. While the rect
 * is moved, dragging is forced off, and the earlier setting is restored afterwards. Awake
 * subscribes to the injected data, and OnDestroy removes the same handlers.
 */
using System.Collections.Generic;
using UnityEngine;
using WinDocky;

public class DashboardOverlayView : MonoBehaviour
{
    /// <summary>
    /// Maps each active item to the view created for it, so that removal and reordering can find
    /// that view.
    /// </summary>
    public readonly Dictionary<DashboardItem, DashboardOverlayViewItem> ItemToView =
        new Dictionary<DashboardItem, DashboardOverlayViewItem>();

    [Inject]
    public readonly IDashboardData Data;

    [Inject]
    public readonly ISceneOverlayCanvas OverlayCanvas;

    private RectTransform _rootCanvas;
    private RectTransform _overlayRectTransform;
    private RectTransform _menuParent;
    private RectTransform _parentRect;

    private bool _canDrag;
    private Vector2 _originalSize;

    [field: SerializeField]
    public Transform ContentRoot { get; private set; }

    [field: SerializeField]
    public DashboardOverlayViewItem ItemTemplate { get; private set; }

    [field: SerializeField]
    public WinDocky.DraggableRect DraggableHeader { get; private set; }

    [field: SerializeField]
    public WinDocky.ResizeableRect Resizer { get; private set; }

    protected virtual void Awake()
    {
        _rootCanvas = GetComponentInParent<Canvas>().rootCanvas.GetComponent<RectTransform>();
        _overlayRectTransform = GetComponent<RectTransform>();
        _parentRect = transform.parent.GetComponent<RectTransform>();
        // The parent's parent is kept so ResetViewTransform can return the parent rect to where it
        // started.
        _menuParent = _parentRect.parent.GetComponent<RectTransform>();

        // Items already active get their views first, and later additions arrive through the
        // AddEvents handler.
        foreach (var item in Data.ActiveItems)
        {
            AddItem(item);
        }

        Data.ShowOverlay.InvokeAndRegisterOnValueChanged(SetShow);
        Data.CanShowOverlay.InvokeAndRegisterOnValueChanged(SetShow);
        Data.CanDragOverlay.InvokeAndRegisterOnValueChangedTo(SetDraggable);
        Data.OnResetViewTransform += ResetViewTransform;
        Data.OnParentViewToOverlay += OnParentViewToOverlay;

        Data.ActiveItems.AddEvents(AddItem, RemoveItem);
        Data.AllItems.OnCollectionModified += ReorderItems;
    }

    private void OnDestroy()
    {
        Data.ShowOverlay.OnValueChanged -= SetShow;
        Data.CanShowOverlay.OnValueChanged -= SetShow;
        Data.CanDragOverlay.OnValueChangedTo -= SetDraggable;
        Data.OnResetViewTransform -= ResetViewTransform;
        Data.OnParentViewToOverlay -= OnParentViewToOverlay;

        Data.ActiveItems.RemoveEvents(AddItem, RemoveItem);
        Data.AllItems.OnCollectionModified -= ReorderItems;
    }

    private void AddItem(DashboardItem item)
    {
        var viewItem = Instantiate(ItemTemplate, ContentRoot);
        viewItem.Item = item;

        // Dictionary.Add throws if the same item is added twice.
        ItemToView.Add(item, viewItem);
        // Reordering moves the new view into its catalogue position.
        ReorderItems();
    }

    private void RemoveItem(DashboardItem item)
    {
        if (ItemToView.TryGetValue(item, out var viewItem))
        {
            ItemToView.Remove(item);
            // Unity objects compare equal to null once destroyed, so an already destroyed view is
            // only dropped from the map.
            if (viewItem != null)
            {
                viewItem.gameObject.Destroy();
            }
        }
    }

    /// <summary>
    /// Walks AllItems in order and sets each shown item's view to that item's index in AllItems, so
    /// the views follow the catalogue order. Items without a view are skipped.
    /// </summary>
    private void ReorderItems()
    {
        for (var i = 0; i < Data.AllItems.Count; i++)
        {
            if (ItemToView.TryGetValue(Data.AllItems[i], out var viewItem))
            {
                viewItem.transform.SetSiblingIndex(i);
            }
        }
    }

    private void SetShow()
    {
        // Unity's destroyed-object comparison stops a late value change from touching this game
        // object after destruction.
        if (this != null)
        {
            // Both flags must be true, so with no active items the overlay stays hidden whatever
            // the user chose.
            gameObject.SetActive(Data.CanShowOverlay && Data.ShowOverlay);
        }
    }

    private void SetDraggable(bool isDraggable)
    {
        if (DraggableHeader != null)
        {
            DraggableHeader.gameObject.SetActive(isDraggable);
        }

        if (Resizer != null)
        {
            Resizer.gameObject.SetActive(isDraggable);
        }
    }

    /// <summary>
    /// Remembers the drag setting, then forces dragging off while the view sits on the overlay
    /// canvas. ResetViewTransform restores the remembered value, so the two calls must be paired
    /// and not nested.
    /// </summary>
    private void OnParentViewToOverlay(float targetWidth, float targetHeight)
    {
        _canDrag = Data.CanDragOverlay.Value;
        Data.CanDragOverlay.Value = false;

        // The root canvas size is saved before reparenting, because MatchOverlayCanvas divides by
        // its height.
        _originalSize = _rootCanvas.sizeDelta;
        _parentRect.SetParent(OverlayCanvas.transform);
        MatchOverlayCanvas(targetWidth, targetHeight);
    }

    private void ResetViewTransform()
    {
        Data.CanDragOverlay.Value = _canDrag;

        _parentRect.SetParent(_menuParent);
        ResetParentRect();
    }

    /// <summary>
    /// Stretches the parent rect over its current parent, zeroes its position and clears all
    /// scaling. It also zeroes the overlay rect's right offset while keeping its top offset.
    /// </summary>
    private void ResetParentRect()
    {
        _parentRect.SetStretched();
        _parentRect.anchoredPosition3D = Vector3.zero;
        _parentRect.localScale = Vector3.one;
        _overlayRectTransform.localScale = Vector3.one;
        _overlayRectTransform.offsetMax = new Vector2(
            0,
            _overlayRectTransform.offsetMax.y
        );
    }

    private void MatchOverlayCanvas(float targetWidth, float targetHeight)
    {
        ResetParentRect();

        // For example, a root canvas 1080 high and a target height of 540 give a scale of 0.5.
        // Because offsetMax.x was just reset to 0, it becomes half the rect width, widening the
        // rect in local units while it is drawn at half size.
        var scale = targetHeight / _originalSize.y;
        _overlayRectTransform.localScale = new Vector3(scale, scale, 1);
        _overlayRectTransform.offsetMax = new Vector2(
            _overlayRectTransform.offsetMax.x - _overlayRectTransform.rect.width * (scale - 1),
            _overlayRectTransform.offsetMax.y
        );
    }
}
