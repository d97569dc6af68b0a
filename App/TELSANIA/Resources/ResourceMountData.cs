/*
 * Holds the fields of the "Resource Mount" inspector panel: an object selector and two named
 * actions, shown in that order, plus a Carried list of extra fields. GetFields yields the
 * reflected fields first and then every Carried entry in list order.
 */
using Deets;
using System;
using System.Collections.Generic;

namespace TELSANIA.Resources
{
    public class ResourceMountData : ResourceParentingData, IInspectorItemData, IDisposable
    {
        [FieldDisplayIndex(0)]
        public readonly EventfulValue<ObjectSelectorFieldViewData> PickFromMenu = new EventfulValue<ObjectSelectorFieldViewData>(new ObjectSelectorFieldViewData(null, null, null, null, default, null));
        [FieldDisplayIndex(1)]
        public readonly EventfulValue<NamedAction> PickFromScene = new EventfulValue<NamedAction>();
        [FieldDisplayIndex(2)]
        public readonly EventfulValue<NamedAction> LiftedBy = new EventfulValue<NamedAction>();

        public string Carrying = "0/1";
        [HideField]
        public readonly List<EventfulField> Carried = new List<EventfulField>();

        /// <summary>
        /// Declared with new, so a call through a ResourceParentingData reference reaches the base
        /// member instead.
        /// </summary>
        public new string PanelName => "Resource Mount";
        public new InspectorPanelPriority PanelPriority => InspectorPanelPriority.ResourceMount;
        public new IEnumerator<EventfulField> GetFields()
        {
            foreach (var field in EventfulField.GetFields(this))
            {
                yield return field;
            }

            // A null or empty Carried list adds nothing after the reflected fields.
            if (!Carried.IsNullOrEmpty())
            {
                for (var i = 0; i < Carried.Count; i++)
                {
                    yield return Carried[i];
                }
            }
        }
    }
}
