/*
 * View for one item. It keeps fixed and dynamic field views, the parents for its dynamic fields,
 * and a RectTransform. Set takes a manager and item data, and the getters then expose both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Deets
{
    public interface IItemView : IComponent, IHasTransform
    {
        RectTransform Transform { get; }
        List<FieldView> FixedFields { get; }
        List<FieldView> DynamicFields { get; }
        /// <summary>
        /// A HashSet, so a field view counts as active at most once.
        /// </summary>
        HashSet<FieldView> ActiveFields { get; }
        List<RectTransform> DynamicFieldParents { get; }
        IItemData ItemData { get; }
        IItemViewManager Manager { get; }

        void Set(IItemViewManager manager, IItemData data);
    }
}
