/*
 * Serves items to a SuperScrollRect as its data provider. SetContent copies the items and calls
 * DoAwake with this object. GetCellCount reports the item count, and SetCell hands the item at a
 * cell's index to that cell's item view, with this object as manager.
 */
using System.Collections.Generic;
using GalvaBex.UI;
using UnityEngine;

namespace Deets
{
    public class SuperScrollDeets : MonoBehaviour, IItemViewManager, ISuperScrollRectDataProvider
    {
        [field: SerializeField] public FieldViewList FieldViewList { get; private set; }
        
        [field: SerializeField] public SuperScrollRect SuperScrollRect { get; private set; }

        private readonly List<IItemData> Items = new List<IItemData>();

        public void SetContent(IEnumerable<IItemData> items)
        {
            Items.Clear();
            Items.AddRange(items);
            SuperScrollRect.DoAwake(this);
        }

        #region ISuperScrollRectDataProvider
        
        public int GetCellCount() => Items.Count;

        public void SetCell(GameObject cell, int index)
        {
            var itemView = cell.GetComponent<IItemView>();
            itemView.Set(this, Items[index]);
        }
        
        #endregion
    }
}
