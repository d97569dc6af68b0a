/*
 * Item data whose fields, by default, are whatever EventfulField.GetFields finds on the data
 * object.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine.Assertions;

namespace Deets
{
    public interface IItemData
    {
        IEnumerator<EventfulField> GetFields() => EventfulField.GetFields(this).GetEnumerator();
    }
}
