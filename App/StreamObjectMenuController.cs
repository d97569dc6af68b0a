/*
 * Fills a selectable menu with all stream objects. When the shared menu data has none yet, it adds
 * State and Type filters and Name and Updated sorters. The item list is rebuilt from scratch
 * whenever the set of objects or of active objects changes. Dispose removes the subscriptions that
 * the constructor made.
 */
using Lorsania;
using System;
using UnityEngine;

public class StreamObjectMenuController : SelectableMenuController
{
    public readonly ISensGridModels Models;
    public readonly IStreamedObjectDeleteController DeleteController;

    public override bool SupportsMultiSelection => true;

    public StreamObjectMenuController(ISelectableMenuData model, ISelection selection, ISelectionTypeController selectionTypeController, ISensGridModels models, IStreamedObjectDeleteController deleteController) : base(model, selection, selectionTypeController)
    {
        Models = models;
        DeleteController = deleteController;
        InitializeDropdowns();
        InitializeSorters();
        Models.Objects.OnCollectionModified += RefreshItems;
        Models.ActiveObjects.OnCollectionModified += RefreshItems;
        RefreshItems();
    }

    public override void Dispose()
    {
        base.Dispose();
        Models.Objects.OnCollectionModified -= RefreshItems;
        Models.ActiveObjects.OnCollectionModified -= RefreshItems;
    }

    private void InitializeDropdowns()
    {
        // Filters are added only once, so menu data that already has dropdowns keeps them.
        if (Model.Dropdowns.Count > 0)
        {
            return;
        }
        var stateFilter = new DropdownFilter("State", item =>
        {
            if(item.Selectable is StreamObject streamObject)
            {
                return streamObject.Active ? "Active" : "Inactive";
            }    
            return "Unknown";
        });
        var typeFilter = new DropdownFilter("Type", item =>
        {
            if (item.Selectable is StreamObject streamObject)
            {
                return streamObject.Item.InstrumentType.TypeNameAlias;
            }
            return "Unknown";
        });
        Model.Dropdowns.SetContents(new[] { stateFilter, typeFilter });
    }

    private void InitializeSorters()
    {
        if (Model.Toggles.Count > 0)
        {
            return;
        }
        var nameFilter = MenuComparer.CreateNameComparer();
        var updatedComparer = MenuComparer.Create<StreamObject>("Updated", (a, b) =>
        {
            // Objects with no current datum compare as the default timestamp, so they sort before
            // any object that has data.
            return (a.Current.Value?.Timestamp ?? default).CompareTo(b.Current.Value?.Timestamp ?? default);
        });
        Model.Sorters.SetContents(new[]{
            nameFilter,
            updatedComparer
        });
    }

    private void RefreshItems()
    {
        // Every change rebuilds all items, so each item's selected state is read again from
        // IsSelected.
        ClearItems();
        foreach(var streamObject in Models.Objects)
        {
            AddItem(streamObject);
        }
        Model.Items.SetContents(Items);
    }

    private void AddItem(StreamObject StreamData)
    {
        // Active objects show "Active: " before their type alias, and inactive ones show the alias
        // alone.
        var subtitle = StreamData.Active ? $"Active: {StreamData.Item.InstrumentType.TypeNameAlias}" : StreamData.Item.InstrumentType.TypeNameAlias;
        var item = new SelectableMenuItemData(StreamData.Thumbnail, StreamData.DisplayName, subtitle, StreamData, IsSelected(StreamData), StreamData.SearchTags);
        item.OnClick += OnDataClick;
        item.OnDoubleClick += _ =>
        {
            OnDataDoubleClick(_);
            // Above read level, a double-click requests deletion of an active object or
            // activates an inactive one.
            if (Features.LiveAsBuilt.Level > FeatureLevel.Read)
            {
                if (StreamData.Active)
                {
                    DeleteController.RequestDelete(StreamData, null);
                }
                else 
                {
                    Models.SetActive(StreamData, true);
                }
            }
        };
        Items.Add(item);
    }
}

/// <summary>
/// Ties the controller to the LiveAsBuilt feature, whose level also gates the double-click actions
/// above.
/// </summary>
public class StreamObjectMenuInstaller : SelectableMenuInstaller<StreamObjectMenuController>
{
    protected override Feature Feature => Features.LiveAsBuilt;
}
