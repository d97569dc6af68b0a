/*
 * Builds the data for the inspector panel on resource deployment, shown only under the Resources
 * feature. It has four collapsible headers: allocation, zones, mobilization dates and layout. The
 * constructor adds each header's input fields to that header, all marked read-only when the
 * feature can't be written. Each header's expanded state starts from a static value shared by
 * every instance, and later toggles are copied back to it. The mobilization date pickers are
 * bounded to a window of 30 days on either side of the current day.
 */
using System;
using System.Collections.Generic;
using TELSANIA.Constants;
using static TELSANIA.Constants.StringFormatUtilities;
using static TELSANIA.Resources.ProgrammeResource;
using UnityEngine;
using Deets;

namespace TELSANIA.Resources
{
    public class ResourceDeploymentData : IInspectorItemData, IItemData
    {
        /// <summary>
        /// Static, so one expanded flag per section outlives each instance; a newly built panel
        /// opens each section as the last one was left.
        /// </summary>
        public static readonly EventfulValue<bool> AllocationExpanded = new EventfulValue<bool>();
        public static readonly EventfulValue<bool> ZonesExpanded = new EventfulValue<bool>();
        public static readonly EventfulValue<bool> MobilizationDatesExpanded = new EventfulValue<bool>();
        public static readonly EventfulValue<bool> LayoutExpanded = new EventfulValue<bool>();

        public Feature Feature => Features.Resources;
        public string PanelName => "Resource Deployment Data";
        public InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourceDeployment;

        public HeaderFieldData Allocation = new HeaderFieldData();
        /// <summary>
        /// Each field marked HideField is not shown on its own but added to the Fields list of the
        /// header declared before it, in the constructor.
        /// </summary>
        [HideField] public InputFieldData AllocationCount = new InputFieldData("0", "Allocation Count", TMPro.TMP_InputField.ContentType.IntegerNumber);
        [HideField] public InputFieldData MobilizationCount = new InputFieldData("0", "Mobilization Count", TMPro.TMP_InputField.ContentType.IntegerNumber);
        [HideField] public DropdownFieldData UnitOfMeasure = new DropdownFieldData(-1, new List<string>(UnitsOfMeasure.Options), "Unit of Measure");

        public HeaderFieldData Zones = new HeaderFieldData();
        /// <summary>
        /// The work zone dropdown starts with a null options list and is wrapped in an
        /// EventfulValue, so the whole dropdown data can be swapped and observed.
        /// </summary>
        [HideField] public EventfulValue<SearchableDropdownFieldData> WorkZone = new EventfulValue<SearchableDropdownFieldData>(new SearchableDropdownFieldData(-1, null, "Work Zone"));

        public HeaderFieldData MobilizationDates = new HeaderFieldData();
        [HideField] public DropdownFieldData MobType = new DropdownFieldData(-1, EnumNames<ResourceDateMode>.Names, "Mobilization Type");

        /// <summary>
        /// Assigned in the constructor rather than here, because the bounds depend on the current
        /// date.
        /// </summary>
        [HideField]
        public PickerFieldData MobIn;

        [HideField]
        public PickerFieldData MobOut;

        [HideField]
        public EventfulValue<MixedValue<bool>> Persist = new EventfulValue<MixedValue<bool>>(false);

        public HeaderFieldData Layout = new HeaderFieldData();
        [HideField] public DropdownFieldData LayoutType = new DropdownFieldData(-1, ResourceLayoutTypeOptions, "Layout Type");
        [HideField] public InputFieldData SidePadding = new InputFieldData("0", "Side Padding", TMPro.TMP_InputField.ContentType.DecimalNumber);
        [HideField] public InputFieldData ForwardPadding = new InputFieldData("0", "Forward Padding", TMPro.TMP_InputField.ContentType.DecimalNumber);
        [HideField] public InputFieldData Amount = new InputFieldData("0", "Amount", TMPro.TMP_InputField.ContentType.DecimalNumber);

        public ResourceDeploymentData()
        {
            // Read once, so every field in this instance gets the same read-only state; a later
            // change in permission doesn't reach fields already built.
            var isReadOnly = !Feature.CanWrite;
            BindIsExpanded(Allocation, AllocationExpanded);
            Allocation.Fields.AddRange(new EventfulField[]
            {
                EventfulField.Create(ToFriendlyName(nameof(AllocationCount)), AllocationCount, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(MobilizationCount)), MobilizationCount, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(UnitOfMeasure)), UnitOfMeasure, isReadOnly)
            });

            BindIsExpanded(Zones, ZonesExpanded);
            Zones.Fields.AddRange(new EventfulField[]
            {
                EventfulField.Create(ToFriendlyName(nameof(WorkZone)), WorkZone, isReadOnly)
            });

            // Date drops the local time of day, so min and max fall on midnight exactly 30 days
            // before and after today.
            var today = DateTime.Now.Date;
            var min = today.AddDays(-30);
            var max = today.AddDays(30);

            // Both pickers get the same min and max bounds; MobIn is built from min and MobOut
            // from max. Both must exist before the MobilizationDates fields are added below, or
            // null would be registered.
            MobIn = new PickerFieldData(new PickerFieldDateData(min, min, max));
            MobOut = new PickerFieldData(new PickerFieldDateData(max, min,max));

            BindIsExpanded(MobilizationDates, MobilizationDatesExpanded);
            MobilizationDates.Fields.AddRange(new EventfulField[]
            {
                EventfulField.Create(ToFriendlyName(nameof(MobType)), MobType, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(MobIn)), MobIn, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(MobOut)), MobOut, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(Persist)), Persist, isReadOnly),
            });

            BindIsExpanded(Layout, LayoutExpanded);
            Layout.Fields.AddRange(new EventfulField[]
            {
                EventfulField.Create(ToFriendlyName(nameof(LayoutType)), LayoutType, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(SidePadding)), SidePadding, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(ForwardPadding)), ForwardPadding, isReadOnly),
                EventfulField.Create(ToFriendlyName(nameof(Amount)), Amount, isReadOnly)
            });
        }

        /// <summary>
        /// First copies the stored flag into the header, then subscribes so each later header
        /// change is written back. The link is one way: setting the static value afterwards doesn't
        /// update a header already bound.
        /// </summary>
        private void BindIsExpanded(HeaderFieldData header, EventfulValue<bool> isExpanded)
        {
            header.IsExpanded.Value = isExpanded.Value;
            header.IsExpanded.OnValueChangedTo += isExpanded.SetValue;
        }
    }
}
