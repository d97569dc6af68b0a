/*
 * Lists the tenant's users sorted by name in a recycling list and rebuilds the list whenever the
 * user collection changes. Each row except the creator's gets a delete action that asks for
 * confirmation before removing the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class TenantUsersView : MonoBehaviour
{
    readonly List<TenantUserItem> Items = new();

    [Inject] public readonly ITenantSettings TenantSettings;

    [field: SerializeField] public RecyclingListView ListView { get; private set; }

    protected virtual void Awake()
    {
        ListView.ItemCallback = UpdateItems;
        TenantSettings.TenantUsers.OnCollectionModified += Refresh;
        Refresh();
    }

    private void OnDestroy()
    {
        TenantSettings.TenantUsers.OnCollectionModified -= Refresh;
    }

    private void Refresh()
    {
        // The whole item list is rebuilt and the row count is reset on every change.
        Items.Clear();

        foreach (var name in TenantSettings.TenantUsers.OrderBy((name) => name.userName))
        {
            Items.Add(new TenantUserItem()
            {
                labelName = name.userName,
                onDelete = TenantSettings.IsCreator(name)
                  ? null
                  : () => TenantSettings.RemoveUser(name),
            });
        }

        ListView.RowCount = Items.Count;
        ListView.Refresh();
    }

    private void UpdateItems(RecyclingListViewItem item, int index)
    {
        var data = Items[index];
        (item as TenantUserViewItem).Init(data.labelName, data.onDelete == null ? null : () => TryRemoveUser(data));
    }

    void TryRemoveUser(TenantUserItem data)
    {
        var popUp = IPopupFactory<IUserInputView>.Create();
        popUp.Title = $"Remove User: {data.labelName}?";
        // The Remove button runs the stored RemoveUser action, and Cancel does nothing.
        popUp.AddButton("Remove", data.onDelete, false, false, true);
        popUp.AddCancelButton("Cancel", null);
    }

    class TenantUserItem
    {
        public string labelName;
        public Action onDelete;
    }
}
