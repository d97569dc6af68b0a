/*
 * Provides the shared delete flow for one kind of selectable item. A handler registers itself with
 * the delete manager at construction when its feature can write. A delete request then passes the
 * manager's permission check, the handler's CanDelete gate and FilterDeletableItems before the
 * manager shows a confirmation dialog. The manager calls back through the explicit
 * IInternalDeleteHandler members, which take untyped ISelectable sequences and narrow them to T
 * with OfType. Subclasses supply Priority, Feature and OnDelete, and may override the verb, body
 * text, gate, filter or dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zenject;

public interface IDeleteHandler<T> where T : ISelectable
{
    IEnumerable<T> FilterDeletableItems(IEnumerable<T> unfilteredItems);
    void RequestDelete(IEnumerable<T> selectedItems, Action<bool> onDeleteConfirmed = null);

    /// <summary>
    /// Default interface method that wraps a single item in a one-element array, so it follows the
    /// same path as the sequence overload.
    /// </summary>
    public void RequestDelete(T selectedItem, Action<bool> onDeleteConfirmed = null)
    {
        RequestDelete(new[] { selectedItem }, onDeleteConfirmed);
    }
}

public abstract class DeleteHandler<T> : IInternalDeleteHandler, IDeleteHandler<T>, IDisposable where T : class, ISelectable
{
    protected readonly ITypedSelection<T> TypedSelection;
    private readonly IDeleteManager DeleteManager;

    public abstract DeletePriority Priority { get; }
    public abstract Feature Feature { get; }
    protected virtual string DeleteVerb => "Delete";
    protected virtual bool IncludeBodyText => true;

    protected DeleteHandler(IDeleteManager deleteManager, ITypedSelection<T> typedSelection)
    {
        DeleteManager = deleteManager;
        TypedSelection = typedSelection;

        // Handlers whose feature cannot write are not registered with the manager, but Dispose
        // still calls Unregister for every handler.
        if (Feature.CanWrite)
        {
            DeleteManager.Register(this);
        }
    }

    public void Dispose()
    {
        DeleteManager.Unregister(this);
    }

    /// <summary>
    /// If the manager refuses, or filtering leaves nothing, the callback gets false at once and no
    /// dialog is shown; otherwise the callback goes to the manager along with the dialog request.
    /// </summary>
    public virtual void RequestDelete(IEnumerable<T> unfilteredItems, Action<bool> onDeleteConfirmed = null)
    {
        if (!DeleteManager.CanDelete(this))
        {
            onDeleteConfirmed?.Invoke(false);
            return;
        }

        if (TryGetFilteredItems(unfilteredItems, out var filteredItems))
        {
            DeleteManager.ShowDeleteDialog(this, filteredItems, onDeleteConfirmed);
        }
        else
        {
            onDeleteConfirmed?.Invoke(false);
        }
    }

    IEnumerable<ISelectable> IInternalDeleteHandler.GetSelectedItems()
    {
        return TypedSelection;
    }

    bool IInternalDeleteHandler.TryGetFilteredItems(IEnumerable<ISelectable> unfilteredItems, out IEnumerable<ISelectable> filteredItems)
    {
        return TryGetFilteredItems(unfilteredItems, out filteredItems);
    }

    void IInternalDeleteHandler.ConfigureDialog(IUserInputView dialog, IEnumerable<ISelectable> filteredItems, Reference<bool> didDelete)
    {
        ConfigureDialog(dialog, filteredItems.OfType<T>(), didDelete);
    }

    void IInternalDeleteHandler.PerformDelete(IEnumerable<ISelectable> filteredItems)
    {
        OnDelete(filteredItems.OfType<T>());
    }

    private bool TryGetFilteredItems(IEnumerable<ISelectable> unfilteredItems, out IEnumerable<ISelectable> filteredItems)
    {
        // CanDelete runs before filtering on every request, so a subclass can use it to capture
        // state that OnDelete reads later.
        if (!CanDelete())
        {
            filteredItems = Enumerable.Empty<ISelectable>();
            return false;
        }

        // OfType drops items that are not T, so a mixed selection yields only this handler's own
        // kind; the method returns false when the filter leaves no items.
        filteredItems = FilterDeletableItems(unfilteredItems.OfType<T>());
        return !filteredItems.IsNullOrEmpty();
    }

    protected virtual bool CanDelete()
    {
        return true;
    }

    public virtual IEnumerable<T> FilterDeletableItems(IEnumerable<T> unfilteredItems)
    {
        return unfilteredItems;
    }

    protected virtual void ConfigureDialog(IUserInputView dialog, IEnumerable<T> filteredItems, Reference<bool> didDelete)
    {
        dialog.Title = GetDeleteConfirmationTitle(filteredItems);
        // Names are listed only for two or more items, since a single item is already named in the
        // title; Count() enumerates the filtered sequence, which may be a lazy iterator that runs
        // again in OnDelete.
        if (IncludeBodyText && filteredItems.Count() > 1)
        {
            var text = ObjectPool.AcquireStringBuilder();
            AddBody(text, filteredItems);
            dialog.AddMultiLineTextField("").Set(ObjectPool.ReleaseToString(text));
        }

        // With dontHide set, the callback hides the dialog itself after OnDelete has run and
        // didDelete is set.
        dialog.AddButton(DeleteVerb, () =>
        {
            OnDelete(filteredItems);
            didDelete.value = true;
            dialog.Hide();
        }, dontHide: true);
        dialog.AddCancelButton();
    }

    protected virtual string GetDeleteConfirmationTitle(IEnumerable<ISelectable> filteredItems)
    {
        var list = filteredItems.ToList();
        // Example: one item named Wall gives "Delete Wall?", and three items give "Delete 3
        // Walls?", taking the type name from the first item for all of them.
        if (list.Count == 1)
        {
            return $"{DeleteVerb} {list[0].SelectableName}?";
        }

        return $"{DeleteVerb} {list.Count} {list[0].SelectableType}s?";
    }

    private void AddBody(StringBuilder text, IEnumerable<ISelectable> items)
    {
        foreach (var item in items)
        {
            // A newline is added only before the second and later names, so the text has no
            // leading blank line.
            if (text.Length > 0)
            {
                text.AppendLine();
            }
            text.Append(item.SelectableName);
        }
    }

    protected abstract void OnDelete(IEnumerable<T> items);
}
