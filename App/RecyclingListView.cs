using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A vertical list of RowCount rows that keeps only as many items as the viewport shows: items
/// are reused for the rows that scroll into view, and ItemCallback fills an item each time it is
/// given a row. Every row has the height of ChildPrefab.
/// </summary>
[RequireComponent(typeof(ScrollRect))]
public class RecyclingListView : MonoBehaviour
{
    public delegate void ItemDelegate(RecyclingListViewItem item, int rowIndex);

    /// <summary>
    /// The template cloned for each item; its height is the row height.
    /// </summary>
    public RecyclingListViewItem ChildPrefab;

    public ItemDelegate ItemCallback;

    private ScrollRect _scrollRect;
    private readonly List<RecyclingListViewItem> _items = new List<RecyclingListViewItem>();
    private int _rowCount;
    /// <summary>The row shown by _items[0].</summary>
    private int _firstRow;

    public int RowCount
    {
        get => _rowCount;
        set
        {
            if (_rowCount == value)
            {
                return;
            }

            _rowCount = value;
            UpdateContentHeight();
            Layout(refreshAll: true);
        }
    }

    private ScrollRect ScrollRect
    {
        get
        {
            if (_scrollRect == null)
            {
                _scrollRect = GetComponent<ScrollRect>();
                _scrollRect.onValueChanged.AddListener(_ => Layout(refreshAll: false));
            }

            return _scrollRect;
        }
    }

    private RectTransform Content => ScrollRect.content;

    private float RowHeight => Mathf.Max(1f, ChildPrefab.RectTransform.rect.height);

    private float ViewportHeight
    {
        get
        {
            RectTransform viewport = ScrollRect.viewport != null ? ScrollRect.viewport : (RectTransform)transform;
            return viewport.rect.height;
        }
    }

    /// <summary>
    /// How far the content is scrolled down from its top.
    /// </summary>
    private float ScrollOffset => Mathf.Max(0f, Content.anchoredPosition.y);

    protected virtual void Awake()
    {
        _ = ScrollRect;
    }

    /// <summary>
    /// Fills every shown item again.
    /// </summary>
    public void Refresh() => Refresh(0, _rowCount);

    /// <summary>
    /// Fills again the shown items of rows rowStart .. rowStart + count - 1.
    /// </summary>
    public void Refresh(int rowStart, int count)
    {
        int end = Mathf.Min(rowStart + count, _rowCount);
        for (int row = Mathf.Max(rowStart, _firstRow); row < end; row++)
        {
            RecyclingListViewItem item = GetRowItem(row);
            if (item == null)
            {
                break;
            }

            FillItem(item, row);
        }
    }

    public void RefreshRow(int row) => Refresh(row, 1);

    /// <summary>
    /// The item showing the row, or null when the row is not in view.
    /// </summary>
    public RecyclingListViewItem GetRowItem(int row)
    {
        int index = row - _firstRow;
        return index >= 0 && index < _items.Count && row < _rowCount ? _items[index] : null;
    }

    public bool IsRowIndexVisible(int row)
    {
        if (row < 0 || row >= _rowCount)
        {
            return false;
        }

        float viewport = ViewportHeight;
        if (viewport <= 0f)
        {
            return true;
        }

        float top = row * RowHeight;
        return top >= ScrollOffset && top + RowHeight <= ScrollOffset + viewport;
    }

    /// <summary>
    /// Scrolls the least distance that brings the whole row into view.
    /// </summary>
    public void ScrollToRow(int row)
    {
        if (IsRowIndexVisible(row))
        {
            return;
        }

        float top = row * RowHeight;
        if (top < ScrollOffset)
        {
            SetScrollOffset(top);
        }
        else
        {
            SetScrollOffset(top + RowHeight - ViewportHeight);
        }
    }

    /// <summary>
    /// Scrolls so that the row is at the top of the viewport (as far as the content allows).
    /// </summary>
    public void ScrollToRowTop(int row) => SetScrollOffset(row * RowHeight);

    /// <summary>
    /// The vertical normalized scroll position (1 at the top, 0 at the bottom) that puts the row at
    /// the top of the viewport.
    /// </summary>
    public float GetRowScrollPositionTop(int row)
    {
        float scrollable = _rowCount * RowHeight - ViewportHeight;
        if (scrollable <= 0f)
        {
            return 1f;
        }

        return 1f - Mathf.Clamp01(row * RowHeight / scrollable);
    }

    /// <summary>
    /// Gives the template and every item the new size, then lays the rows out again.
    /// </summary>
    public void SetItemsHeight(Vector2 sizeDelta)
    {
        ChildPrefab.RectTransform.sizeDelta = sizeDelta;
        foreach (RecyclingListViewItem item in _items)
        {
            item.RectTransform.sizeDelta = sizeDelta;
        }

        UpdateContentHeight();
        Layout(refreshAll: true);
    }

    private void SetScrollOffset(float offset)
    {
        float max = Mathf.Max(0f, _rowCount * RowHeight - ViewportHeight);
        Vector2 position = Content.anchoredPosition;
        position.y = Mathf.Clamp(offset, 0f, max);
        Content.anchoredPosition = position;
        Layout(refreshAll: false);
    }

    private void UpdateContentHeight()
    {
        Vector2 size = Content.sizeDelta;
        size.y = _rowCount * RowHeight;
        Content.sizeDelta = size;
    }

    /// <summary>
    /// Works out the rows in view, makes or hides items so there is one per row in view and puts
    /// each at its row. Items that change row are filled; with refreshAll every item is.
    /// </summary>
    private void Layout(bool refreshAll)
    {
        float viewport = ViewportHeight;
        int first;
        int count;
        if (viewport <= 0f)
        {
            // No layout has sized the viewport: every row counts as in view.
            first = 0;
            count = _rowCount;
        }
        else
        {
            first = Mathf.Clamp(Mathf.FloorToInt(ScrollOffset / RowHeight), 0, Mathf.Max(0, _rowCount - 1));
            count = Mathf.Min(Mathf.CeilToInt(viewport / RowHeight) + 1, _rowCount - first);
        }

        while (_items.Count < count)
        {
            RecyclingListViewItem item = Instantiate(ChildPrefab, Content);
            // Items are injected as the scene's objects are, so their [Inject] members are set.
            Injector.Instance?.Inject(item.gameObject);
            _items.Add(item);
        }

        _firstRow = first;
        for (int i = 0; i < _items.Count; i++)
        {
            RecyclingListViewItem item = _items[i];
            bool shown = i < count;
            int row = first + i;
            bool changedRow = item.CurrentRow != row || item.ParentList != this || !item.gameObject.activeSelf;
            item.gameObject.SetActive(shown);
            if (!shown)
            {
                continue;
            }

            Vector2 position = item.RectTransform.anchoredPosition;
            position.y = -row * RowHeight;
            item.RectTransform.anchoredPosition = position;

            if (refreshAll || changedRow)
            {
                FillItem(item, row);
            }
        }
    }

    private void FillItem(RecyclingListViewItem item, int row)
    {
        item.NotifyCurrentAssignment(this, row);
        ItemCallback?.Invoke(item, row);
    }
}
