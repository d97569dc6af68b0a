/*
 * Turns clicks on menu items into selection changes and keeps each item's selected flag in step
 * with the selection. The constructor writes the controller's support flags into the model and
 * subscribes to the selection; Dispose undoes those subscriptions. A click first resolves the
 * selection type. It then gathers the selectables to apply, which for Unique is the range the
 * model reports from the view's filtered rows, and passes them to Selection.ApplySelection.
 * Selection changes are queued through DelayCall.AddUnique, not handled inline, and the queued
 * call recomputes IsSelected for every item.
 */
using System.Linq;
using System.Collections.Generic;
using System;

public class SelectableMenuController : IDisposable
{
    public ISelectableMenuData Model { get; }
    public ISelection Selection { get; }
    public ISelectionTypeController SelectionTypeController { get; }

    protected readonly List<SelectableMenuItemData> Items = new List<SelectableMenuItemData>();

    public virtual bool SupportsMultiSelection => true;
    public virtual bool SupportsUIResize => true;
    public virtual bool SupportsListGridMode => false;

    public SelectableMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController)
    {
        Model = model;
        Selection = selection;
        SelectionTypeController = selectionTypeController;

        Model.SupportsUIResize.Value = SupportsUIResize;
        Model.SupportsGridListMode.Value = SupportsListGridMode;

        Selection.OnCollectionModified += DelayOnSelectionModified;
        Selection.OnItemAdded += TryScrollToRow;
    }

    public virtual void Dispose()
    {
        Selection.OnCollectionModified -= DelayOnSelectionModified;
        Selection.OnItemAdded -= TryScrollToRow;
    }

    protected virtual void TryScrollToRow(ISelectable selectable)
    {
        // Selectables added to the selection that have no row in Items are ignored.
        var toScrollTo = Items.FirstOrDefault((item) => { return item.Selectable == selectable; });
        if (toScrollTo == null)
        {
            return;
        }

        Model.ScrollToItem(toScrollTo);
    }

    protected virtual void ClearItems()
    {
        Items.DisposeAllAndClear();
    }

    protected virtual bool IsSelected(ISelectable selectable)
    {
        return Selection.Contains(selectable);
    }

    protected void OnDataClick(SelectableMenuItemData data)
    {
        SelectionType type = SelectionTypeController.CurrentType;

        // Without multi-selection, Union, Intersection and Unique become Replace. Toggle on an
        // unselected item becomes Replace, while Toggle on a selected item stays Toggle. Other
        // types pass through unchanged.
        if (!SupportsMultiSelection)
        {
            switch (type)
            {
                default:
                    break;

                case SelectionType.Union:
                case SelectionType.Intersection:
                case SelectionType.Unique:
                {
                    type = SelectionType.Replace;
                    break;
                }

                case SelectionType.Toggle:
                {
                    if (!IsSelected(data.Selectable))
                    {
                        type = SelectionType.Replace;
                    }

                    break;
                }
            }
        }

        // The pooled list goes back to the pool right after ApplySelection, so it is reused and
        // should not be kept beyond that call.
        var collection = ObjectPool.AcquireList<ISelectable>();
        if (type == SelectionType.Unique)
        {
            var originalRange = ObjectPool.AcquireList<ISelectable>();
            // If no range is available, for example when the clicked item is filtered out, the
            // collection stays empty and ApplySelection is still called with Unique.
            if (Model.TryGetSelectionRange(data, originalRange))
            {
                CollectSelectables(originalRange, collection);
            }

            ObjectPool.Release(originalRange);
        }
        else
        {
            CollectSelectables(data.Selectable, collection);
        }

        Selection.ApplySelection(type, collection);
        ObjectPool.Release(collection);
    }

    protected virtual void OnDataDoubleClick(SelectableMenuItemData data)
    {
        DelayCall.AddUnique(SelectionInspectorController.Open);
    }

    private void CollectSelectables(IEnumerable<ISelectable> from, List<ISelectable> selectables)
    {
        foreach (var item in from)
        {
            CollectSelectables(item, selectables);
        }
    }

    /// <summary>
    /// Subclasses can override this to expand one selectable into several; the range overload
    /// routes each element through here.
    /// </summary>
    protected virtual void CollectSelectables(ISelectable from, List<ISelectable> selectables)
    {
        selectables.Add(from);
    }

    private void DelayOnSelectionModified()
    {
        DelayCall.AddUnique(OnSelectionModified);
    }

    protected virtual void OnSelectionModified()
    {
        foreach (var item in Items)
        {
            item.IsSelected.Value = IsSelected(item.Selectable);
        }
    }
}
