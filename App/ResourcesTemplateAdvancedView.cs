/*
 * Read-only advanced view of a resource template. SetContent locks the form, copies a
 * ResourceData's cost, fuel, production and info fields into the inherited widgets, and asks the
 * resource cache for the thumbnail by Guid. SetThumbnail receives the image once, shows it and
 * drops the cache entry.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using TELSANIA.Resources;
using Zenject;
using TELSANIA;

public class ResourcesTemplateAdvancedView :
    ResourcesDataView,
    IResourcesTemplateAdvancedView
{
    /// <summary>
    /// The empty default delegate lets the button's listener invoke the event even when nothing has
    /// subscribed.
    /// </summary>
    public event Action OnDeleteButton = delegate { };

    private ResourceCache.Resource _cachedResource;

    [field: Header("Buttons")]
    [field: SerializeField]
    public Button DeleteButton { get; private set; }

    protected override void Awake()
    {
        DeleteButton.onClick.AddListener(() => OnDeleteButton());
        FeatureEnforcer.Enforce(Features.Resources, DeleteButton);
        base.Awake();
    }

    public void SetContent(ResourceData resource)
    {
        // Locking first also closes the combo box panels before SetComboBox writes values.
        IsInteractable = false;

        NameInput.text = resource.Name ?? "No Value";

        CostRateInput.text = resource.Cost.Rate.ToString();
        CostSellRateInput.text = resource.Cost.SellRate.ToString();
        CostDayRateInput.text = resource.Cost.DayRate.ToString();
        CostPerUnitOfMeasureInput.text = resource.Cost.PerUoM.ToString();
        CostUnitOfTimeDropdown.SetValueText(resource.Cost.UoT);

        // The plant id always shows "0", and the production unit of time always shows the first
        // option, "None", whatever the resource holds.
        PlantIdInput.text = Zero;
        PlantMakeModelInput.text = string.IsNullOrWhiteSpace(resource.ModelMake) ? "n/a" : resource.ModelMake;

        FuelBurnRateInput.text = resource.Fuel.Rate.ToString();

        FuelTypeDropdown.SetValueText(resource.Fuel.FuelType);
        FuelUnitOfTimeDropdown.SetValueText(resource.Fuel.UoT);

        ProductionRateInput.text = resource.Capacity.Count.ToString();
        ProductionUnitOfMeasureDropdown.SetValueText(resource.Capacity.UoM);
        ProductionUnitOfTimeDropdown.SetValueText(UnitOfTimeOptions[0]);

        GroupDropdown.SetValueText(resource.Group);
        SetComboBox(InfoDisiplineComboBox, resource.Discipline ?? "No Value");
        SetComboBox(InfoTypeComboBox, resource.Type ?? "No Value");
        
        DeleteButton.gameObject.SetActive(resource is PrefabDefinition);

        // Unregistering the previous resource's callback stops a late thumbnail for it from
        // replacing this one; if no cache entry is found, the image is cleared.
        _cachedResource?.Thumbnail.Unregister(SetThumbnail);
        _cachedResource = ResourceCache.TryGetResource(resource.Guid);
        if(_cachedResource is not null) {
            _cachedResource.Thumbnail.GetThumbnail(SetThumbnail);
        }
        else {
            ImageField.Value = null;
        }
    }

    private void SetThumbnail(Texture2D thumbnail)
    {
        // Unregisters and nulls _cachedResource right after, so each request shows one image and
        // the next SetContent skips the unregister.
        ImageField.Value = new Deets.ImageFieldViewData(_cachedResource.Data.Name, thumbnail);

        _cachedResource.Thumbnail.Unregister(SetThumbnail);
        _cachedResource = null;
    }
}
