/*
 * Shows toasts raised by Toast.Instance in ContentRoot, newest at the top, and reuses items from a
 * pool. When the content grows taller than the view, the bottom (oldest) toast is released first.
 * While the pointer rests on a toast, items above it are hidden rather than released, and their
 * slots are reused for new toasts, so the hovered toast does not shift. Once the pause ends, every
 * hidden item goes back to the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;

public class ToastView : MonoBehaviour
{
    [field: SerializeField]
    public ToastViewItem TemplateItem { get; private set; }

    [field: SerializeField]
    public RectTransform ContentRoot { get; private set; }

    private ActivePrefabPool<ToastViewItem> _toastPool;

    private RectTransform _viewBounds;

    /// <summary>
    /// Hidden items above the paused toast, ordered from highest sibling index to lowest.
    /// </summary>
    private readonly List<ToastViewItem> _hiddenToasts = new List<ToastViewItem>();
    [Inject]
    private readonly IToast _toastSettings;
    private ToastViewItem _pausedToast;

    void Awake()
    {
        _viewBounds = GetComponent<RectTransform>();
        _toastPool = new ActivePrefabPool<ToastViewItem> { Prefab = TemplateItem };
        if (Toast.Instance != null)
        {
            Toast.Instance.OnNewToastCreated += DisplayToast;
        }
        _toastSettings.IsMuted.InvokeAndRegisterOnValueChangedTo(OnMuted);
    }

    void OnDestroy()
    {
        if (Toast.Instance != null)
        {
            Toast.Instance.OnNewToastCreated -= DisplayToast;
        }
        _toastSettings.IsMuted.OnValueChangedTo -= OnMuted;
        _toastPool.Dispose();
    }

    private void OnMuted(bool isMuted)
    {
        if (isMuted)
        {
            _toastPool.ReleaseAllAndClear();
        }
    }

    private void DisplayToast(ToastData toastData)
    {
        if (_toastSettings.IsMuted.Value)
            return;
        CheckOverflow();

        ToastViewItem toastViewItem = null;
        // While a toast is paused, a hidden slot is reused so no new child is inserted; the last
        // entry is the one nearest the top.
        if (_hiddenToasts.Count > 0 && _pausedToast != null)
        {
            toastViewItem = _hiddenToasts[^1];
            _hiddenToasts.Remove(toastViewItem);
        }
        else
        {
            // Acquiring an item and moving it to first shifts every sibling down one place, so the
            // paused toast is put back at its old index. Example: [A, P, B] becomes [N, A, P, B],
            // then P returns to index 1, giving [N, P, A, B].
            var pausedToastIndex = -1;
            if (_pausedToast != null)
            {
                pausedToastIndex = _pausedToast.transform.GetSiblingIndex();
            }
            toastViewItem = _toastPool.Acquire(ContentRoot);
            toastViewItem.transform.SetAsFirstSibling();
            if (_pausedToast != null)
            {
                _pausedToast.transform.SetSiblingIndex(pausedToastIndex);
            }
        }
        toastViewItem.Initialize(toastData, ReleaseToastItem, HandlePauseStateChange);
    }

    void CheckOverflow()
    {
        if (ContentRoot.rect.height > _viewBounds.rect.height && ContentRoot.childCount > 0)
        {
            // Children come back in hierarchy order, and new toasts are inserted first, so the
            // last entry is the oldest.
            var oldestItem = ContentRoot.GetComponentsInChildren<ToastViewItem>();
            ReleaseToastItem(oldestItem[^1]);
        }
    }

    /// <summary>
    /// Items also call this after their exit animation. An item above the paused toast is hidden
    /// and kept, inserted before the first hidden item with a lower sibling index, which preserves
    /// the list order.
    /// </summary>
    void ReleaseToastItem(ToastViewItem toastViewItem)
    {
        toastViewItem.StopCoroutines();
        if (_pausedToast != null && toastViewItem.transform.GetSiblingIndex() < _pausedToast.transform.GetSiblingIndex())
        {
            toastViewItem.HideToast();
            var insertIndex = _hiddenToasts.FindIndex(item => item.transform.GetSiblingIndex() < toastViewItem.transform.GetSiblingIndex());
            if (insertIndex == -1)
            {
                _hiddenToasts.Add(toastViewItem);
            }
            else
            {
                _hiddenToasts.Insert(insertIndex, toastViewItem);
            }
            return;
        }
        _hiddenToasts.Remove(toastViewItem);
        _toastPool.Release(toastViewItem);
    }

    /// <summary>
    /// Ending a pause releases every hidden item at once and forgets the paused toast.
    /// </summary>
    void HandlePauseStateChange(ToastViewItem toastViewItem, bool isPaused)
    {
        if (isPaused)
        {
            _pausedToast = toastViewItem;
        }
        else
        {
            foreach (var hiddenToast in _hiddenToasts)
            {
                _toastPool.Release(hiddenToast);
            }
            _hiddenToasts.Clear();
            _pausedToast = null;
        }
    }
}
