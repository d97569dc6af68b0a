/*
 * A search set editor view with a tab, a behaviour dropdown and top and bottom filter groups. It
 * is shown with an operation and filters, and raises remove, apply, cancel and operation events.
 */
using System;
using Deets;
using UnityEngine;
using WinDocky;

public interface ISearchSetEditor
{
    event Action OnRemove;
    event Action OnApply;
    event Action OnCancel;
    event Action<AnyOfTheseMode> OnOperationChanged;

    TabContent TabContent { get; }

    IDropdownFieldView BehaviorTypeDropdown { get; }
    ISearchSetEditorGroup TopFilterGroup { get; }
    ISearchSetEditorGroup BottomFilterGroup { get; }
    ISearchSetEditorController Controller { get; set; }

    void Hide();
    void Clear();
    void Cancel();
    /// <summary>
    /// params lets callers pass any number of filter strings, including none.
    /// </summary>
    void Show(AnyOfTheseMode operation, params string[] filters);
    /// <summary>
    /// Reset and remove each take a callback here rather than raising an event.
    /// </summary>
    void CanReset(Action onReset);
    void CanRemove(Action onRemove);
    void SetSaveButtonInteractable(bool isInteractable);
    void SetRefreshButtonInteractable(bool isInteractable);
}
