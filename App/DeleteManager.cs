using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

/// <summary>
/// Manages user deletion of items through keyboard input based on item handled implementing
/// <see cref="IInternalDeleteHandler" />. Central class to handle cases in which something is unable to be deleted.
/// </summary>
public class DeleteManager : IDeleteManager, IKeyInputHandler, IDisposable
{
    /// <summary>
    /// Shared process-wide instance; callers reach the manager through this field rather than
    /// constructing their own.
    /// </summary>
    public static readonly IDeleteManager Instance = new DeleteManager();

    // Only allow one dialog open at a time.
    // This is currently specific to keyboard input handling.
    private IUserInputView _userInputView;
    private readonly List<IInternalDeleteHandler> _handlers = new();

    private DeleteManager() => KeyInputManager.Instance.AddHandler(this);

    public bool CanDelete(IInternalDeleteHandler handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }


        // A registered handler may delete only while no dialog is open, so a second request cannot
        // stack a dialog on the first.
        return _handlers.Contains(handler) && _userInputView == null;
    }

    public void Dispose()
    {
        // Removing the key handler first stops further Delete presses from opening a dialog while
        // the current one is being closed.
        KeyInputManager.Instance.RemoveHandler(this);
        if (_userInputView != null)
        {
            _userInputView.Hide();
            _userInputView = null;
        }
    }

    public void Register(IInternalDeleteHandler handler)
    {
        if (handler == null)
        {
            throw new ArgumentNullException(nameof(handler));
        }

        if (_handlers.Contains(handler))
        {
            // Duplicate registration is rejected so one handler never gets two turns in the
            // priority walk.
            throw new InvalidOperationException("Handler already registered.");
        }

        _handlers.Add(handler);
        // Kept sorted ascending by Priority, so HandleDelete asks lower values first.
        _handlers.Sort((a, b) => a.Priority.CompareTo(b.Priority));
    }

    public void Unregister(IInternalDeleteHandler handler)
    {
        // Removing a handler that was never registered is a no-op.
        _handlers.Remove(handler);
    }

    KeyInputPriority IKeyInputHandler.KeyPriority => KeyInputPriority.Default;
    KeyCode[] IKeyInputHandler.KeysHandled { get; } = { KeyCode.Delete };

    public void OnKeyEvent(KeyInputEvent keyEvent)
    {
        // Acting on key release instead of press means holding Delete opens one dialog, not one
        // per repeat.
        if (keyEvent.Key != KeyCode.Delete || keyEvent.Phase != KeyInputPhase.Release)
        {
            return;
        }

        if (HandleDelete())
        {
            keyEvent.Use();
        }
    }

    private bool HandleDelete()
    {
        // The first handler whose filter accepts the selection wins; later handlers are not
        // consulted, and the key is not consumed when none accept.
        foreach (var handler in _handlers)
        {
            var selectedItems = handler.GetSelectedItems();
            if (handler.TryGetFilteredItems(selectedItems, out var filteredItems))
            {
                ShowDeleteDialog(handler, filteredItems);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Shows a generic popup when deleting items
    /// </summary>
    /// <param name="handler">The delete handler associated with this popup</param>
    /// <param name="filteredItems">Filtered items that will be used when deleting.</param>
    /// <param name="onDeleteConfirmed">Callback invoked when the dialog closes. The boolean indicates whether the items were deleted</param>
    public void ShowDeleteDialog(IInternalDeleteHandler handler, IEnumerable<ISelectable> filteredItems, Action<bool> onDeleteConfirmed = null)
    {
        if (_userInputView != null)
        {
            // Refusing a second dialog still reports false, so callers waiting on the callback
            // always get an answer.
            onDeleteConfirmed?.Invoke(false);
            return;
        }

        _userInputView = IPopupFactory<IUserInputView>.Create();

        var items = filteredItems.ToList();
        var didDelete = new Reference<bool>();
        // didDelete is shared with the handler, which is expected to set it before the dialog
        // closes; the close callback reads it then.
        handler.ConfigureDialog(_userInputView, items, didDelete);
        _userInputView.OnClose += () =>
        {
            // Clearing the field on close is what lets CanDelete and later Delete presses succeed
            // again.
            _userInputView = null;
            onDeleteConfirmed?.Invoke(didDelete.value);
        };
    }
}
