/*
 * Data for a collapsible header: an eventful expanded flag and the child fields it groups, which
 * GetFields yields one at a time.
 */
using System;
using System.Collections.Generic;

namespace Deets
{
    public class HeaderFieldData : IDeetsInteractableData, IItemData
    {
        [HideField] public EventfulValue<bool> IsExpanded = new EventfulValue<bool>();
        [HideField] public List<EventfulField> Fields = new List<EventfulField>();

        public HeaderFieldData(Action<bool> onExpandedChanged = null, bool expandOnInitialize = false)
        {
            if (onExpandedChanged != null)
            {
                // The callback is registered before the initial assignment, so it can see that
                // assignment when it changes the value.
                IsExpanded.OnValueChangedTo += onExpandedChanged;
            }

            IsExpanded.Value = expandOnInitialize;
        }

        public IEnumerator<EventfulField> GetFields()
        {
            // A null or empty list yields no fields.
            if (Fields.IsNullOrEmpty())
            {
                yield break;
            }

            for (var i = 0; i < Fields.Count; i++)
            {
                yield return Fields[i];
            }
        }
    }
}
