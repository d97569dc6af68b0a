using UnityEngine;

/// <summary>
/// A view of one active dashboard item. Setting Item clears the old item, then sets up the new
/// one; destroying the view clears it too.
/// </summary>
public abstract class DashboardActiveViewItemBase : MonoBehaviour
{
    private DashboardItem _item;

    public DashboardItem Item
    {
        get => _item;
        set
        {
            if (_item != null)
            {
                OnClearItem();
            }

            _item = value;

            if (_item != null)
            {
                OnSetItem();
            }
        }
    }

    protected virtual void OnSetItem()
    {
    }

    protected virtual void OnClearItem()
    {
    }

    protected virtual void OnDestroy()
    {
        Item = null;
    }
}
