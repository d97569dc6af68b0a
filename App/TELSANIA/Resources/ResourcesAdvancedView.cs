/*
 * Binds one project resource to an edit panel. SetContent fills the inputs, picks read-only or
 * edit mode and asks the resource cache for a thumbnail, which arrives later through SetThumbnail.
 * Button clicks are passed on as events for another object to handle. ApplyTo copies the edited
 * inputs back onto a resource. The pending thumbnail request is held in _cachedResource between
 * SetContent and the callback, so SetContent must be the call that sets it.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace TELSANIA.Resources
{
    public class ResourcesAdvancedView : ResourcesDataView, IResourcesAdvancedView
    {
        /// <summary>
        /// Exactly one of these two groups is shown at a time; SetButtonsActive picks which one.
        /// </summary>
        [field: SerializeField, Header("Content")]
        public GameObject EditModeButtons { get; private set; }
        [field: SerializeField]
        public GameObject ReadOnlyButtons { get; private set; }

        [field: SerializeField, Header("Buttons")]
        public Button EditButton { get; private set; }
        [field: SerializeField]
        public Button AcceptButton { get; private set; }
        [field: SerializeField]
        public Button ResetButton { get; private set; }
        [field: SerializeField]
        public Button CopyButton { get; private set; }
        [field: SerializeField]
        public Button PasteButton { get; private set; }

        /// <summary>
        /// Switching mode swaps the button groups; leaving edit mode also disables paste.
        /// </summary>
        public override bool IsInteractable
        {
            get => base.IsInteractable;
            set
            {
                // True shows the edit group and false shows the read-only group.
                SetButtonsActive(value ? EditModeButtons : ReadOnlyButtons);
                if (!value)
                {
                    SetPasteButtonInteractable(false);
                }

                base.IsInteractable = value;
            }
        }

        /// <summary>
        /// Resource whose thumbnail callback is still pending. It is null when no request is
        /// pending or after SetThumbnail has run.
        /// </summary>
        private ResourceCache.Resource _cachedResource = null;

        /// <summary>
        /// Each event starts with an empty handler, so invoking it with no subscribers never
        /// throws.
        /// </summary>
        public event Action OnEditButton = () => { };
        public event Action OnAcceptButton = () => { };
        public event Action OnResetButton = () => { };
        public event Action OnCopyButton = () => { };
        public event Action OnPasteButton = () => { };

        protected override void Awake()
        {
            // The lambdas read each event when the button is clicked, so handlers added after
            // Awake are still called.
            EditButton.onClick.AddListener(() => OnEditButton());
            AcceptButton.onClick.AddListener(() => OnAcceptButton());
            ResetButton.onClick.AddListener(() => OnResetButton());
            CopyButton.onClick.AddListener(() => OnCopyButton());
            PasteButton.onClick.AddListener(() => OnPasteButton());

            FeatureEnforcer.Enforce(Features.Resources, EditButton);
            FeatureEnforcer.Enforce(Features.Resources, AcceptButton);
            FeatureEnforcer.Enforce(Features.Resources, ResetButton);
            FeatureEnforcer.Enforce(Features.Resources, CopyButton);
            FeatureEnforcer.Enforce(Features.Resources, PasteButton);

            base.Awake();
        }

        public void SetContent(ProgrammeResource programmeResource, bool readOnly)
        {
            // Editing requires feature level above 1; lower levels always show read-only.
            IsInteractable = (int)Features.Resources.Level > 1 && !readOnly;

            // Missing text fields show "No Value", which is written back on accept unless changed.
            NameInput.text = programmeResource.Name ?? "No Value";
            // Numbers are written with ToString in the current culture, the same culture that
            // float.TryParse uses in ApplyTo, so an unchanged value parses back to the same
            // number.
            CostRateInput.text = programmeResource.Cost.Rate.ToString();
            CostSellRateInput.text = programmeResource.Cost.SellRate.ToString();
            CostDayRateInput.text = programmeResource.Cost.DayRate.ToString();
            CostPerUnitOfMeasureInput.text = programmeResource.Cost.PerUnitOfMeasure.ToString();
            FuelBurnRateInput.text = programmeResource.Fuel.Rate.ToString();
            PlantIdInput.text = programmeResource.Plant.PlantId.ToString();
            PlantMakeModelInput.text = programmeResource.Plant.MakeModel ?? "No Value";
            ProductionRateInput.text = programmeResource.Production.Rate.ToString();

            // Dropdowns are matched by their text value, not by index.
            GroupDropdown.SetValueText(programmeResource.Group);
            CostUnitOfTimeDropdown.SetValueText(programmeResource.Cost.UnitOfTime);
            FuelTypeDropdown.SetValueText(programmeResource.Fuel.FuelType);
            FuelUnitOfTimeDropdown.SetValueText(programmeResource.Fuel.UnitOfTime);
            ProductionUnitOfMeasureDropdown.SetValueText(programmeResource.Production.UnitOfMeasure);
            ProductionUnitOfTimeDropdown.SetValueText(programmeResource.Production.UnitOfTime);

            SetComboBox(InfoDisiplineComboBox, programmeResource.Discipline ?? "No Value");
            SetComboBox(InfoTypeComboBox, programmeResource.Type ?? "No Value");

            // Detaches the callback from the previous resource before _cachedResource is replaced.
            // Otherwise a late thumbnail from the earlier resource could overwrite the image and
            // be labelled with the new resource's name.
            _cachedResource?.Thumbnail?.Unregister(SetThumbnail);
            // This may return null when the guid is not cached, which is why the accesses that
            // follow use null-conditional operators.
            _cachedResource = ResourceCache.TryGetResource(programmeResource.Guid);
            // Unregisters first so the callback is never registered twice for the same thumbnail.
            if (_cachedResource?.Thumbnail != null)
            {
                _cachedResource.Thumbnail.Unregister(SetThumbnail);
                _cachedResource.Thumbnail.GetThumbnail(SetThumbnail);
            }
            else
            {
                // Clears the image so a previous resource's thumbnail does not remain.
                ImageField.Value = null;
            }
        }

        /// <summary>
        /// Reads _cachedResource without a null check, so it relies on being registered only by
        /// SetContent while that field is set.
        /// </summary>
        private void SetThumbnail(Texture2D thumbnail)
        {
            // Runs once per request: unregisters itself and drops the cached entry.
            ImageField.Value = new Deets.ImageFieldViewData(_cachedResource.Data.Name, thumbnail);
            // Unregistering here means a second delivery of the same thumbnail does not reach this
            // method.
            _cachedResource.Thumbnail.Unregister(SetThumbnail);
            _cachedResource = null;
        }

        /// <summary>
        /// Paste stays disabled below feature level 2 whatever the caller asks.
        /// </summary>
        public void SetPasteButtonInteractable(bool isInteractable) => PasteButton.SetInteractable((int)Features.Resources.Level > 1 && isInteractable);

        /// <summary>
        /// Passing one group shows it and hides the other. Passing any other object hides both
        /// groups.
        /// </summary>
        private void SetButtonsActive(GameObject parent)
        {
            ReadOnlyButtons.SetActive(parent == ReadOnlyButtons);
            EditModeButtons.SetActive(parent == EditModeButtons);
        }

        /// <summary>
        /// Text fields with errors, and blank group, discipline or type, keep the resource's
        /// existing values.
        /// </summary>
        public void ApplyTo(ProgrammeResource resource)
        {
            // A blank name with no error is still written, so the name can be cleared.
            if (!NameInput.HasError)
            {
                resource.Name = NameInput.text;
            }

            // For example, a group of "  " is treated as blank and the current group stays.
            var group = GroupDropdown.GetValueText();
            if (!string.IsNullOrWhiteSpace(group))
            {
                resource.Group = group;
            }

            if (!string.IsNullOrWhiteSpace(InfoDisiplineComboBox.Text))
            {
                resource.Discipline = InfoDisiplineComboBox.Text;
            }

            if (!string.IsNullOrWhiteSpace(InfoTypeComboBox.Text))
            {
                resource.Type = InfoTypeComboBox.Text;
            }

            // The nested cost, fuel, plant and production data are handled by the private
            // overloads below, chosen by parameter type.
            ApplyTo(resource.Cost);
            ApplyTo(resource.Fuel);
            ApplyTo(resource.Plant);
            ApplyTo(resource.Production);
        }

        private void ApplyTo(ProgrammeResource.ResourceCost cost)
        {
            // Numbers that have errors or fail to parse leave the previous value; parsing uses the
            // current culture.
            if (!CostRateInput.HasError && float.TryParse(CostRateInput.text, out var rate))
            {
                // For example, "12.5" under an English culture sets 12.5, while "abc" fails to
                // parse and keeps the old rate.
                cost.Rate = rate;
            }
            if (!CostSellRateInput.HasError && float.TryParse(CostSellRateInput.text, out var sellRate))
            {
                cost.SellRate = sellRate;
            }
            if (!CostDayRateInput.HasError && float.TryParse(CostDayRateInput.text, out var dayRate))
            {
                cost.DayRate = dayRate;
            }
            if (!CostPerUnitOfMeasureInput.HasError && float.TryParse(CostPerUnitOfMeasureInput.text, out var perUnitOfMeasure))
            {
                cost.PerUnitOfMeasure = perUnitOfMeasure;
            }
            // Dropdown values are always written, even when empty.
            cost.UnitOfTime = CostUnitOfTimeDropdown.GetValueText();
        }

        private void ApplyTo(ProgrammeResource.ResourceFuel fuel)
        {
            // The fuel type is written without any check, unlike the burn rate below.
            fuel.FuelType = FuelTypeDropdown.GetValueText();
            if (!FuelBurnRateInput.HasError && float.TryParse(FuelBurnRateInput.text, out var rate))
            {
                fuel.Rate = rate;
            }
            fuel.UnitOfTime = FuelUnitOfTimeDropdown.GetValueText();
        }

        private void ApplyTo(ProgrammeResource.ResourcePlant plant)
        {
            // The plant id is parsed as an int, so text such as "12.0" fails to parse and keeps
            // the previous id.
            if (!PlantIdInput.HasError && int.TryParse(PlantIdInput.text, out var plantId))
            {
                plant.PlantId = plantId;
            }
            // Make and model is copied unparsed, so an empty field clears it.
            if (!PlantMakeModelInput.HasError)
            {
                plant.MakeModel = PlantMakeModelInput.text;
            }
        }

        private void ApplyTo(ProgrammeResource.ResourceProduction production)
        {
            // A production rate that fails to parse keeps its value, but both units of production
            // are always overwritten from their dropdowns.
            if (!ProductionRateInput.HasError && float.TryParse(ProductionRateInput.text, out var rate))
            {
                production.Rate = rate;
            }
            production.UnitOfMeasure = ProductionUnitOfMeasureDropdown.GetValueText();
            production.UnitOfTime = ProductionUnitOfTimeDropdown.GetValueText();
        }
    }
}
