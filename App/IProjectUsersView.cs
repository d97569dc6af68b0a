/*
 * A user list view that takes rows of item data and can be cleared; each row sets itself from its
 * data.
 */
using UnityEngine;
using Lorsania.Builder;

public interface IProjectUsersView
{
    void AddItem(ProjectUserItemData data);
    void ClearView();
}

public interface IProjectUsersViewItem
{
    void Set(ProjectUserItemData data);
}
