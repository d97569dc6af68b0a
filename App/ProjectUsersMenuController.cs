/*
 * Shows project members as selectable menu items and rebuilds the whole list whenever the users
 * collection changes. The constructor subscribes RefreshItems, adds one name sorter if none exist
 * and fills the list, and Dispose removes that same handler.
 */
using Lorsania.Builder;
/// <summary>
/// Lists project members with their permission level as the subtitle.
/// </summary>
public class ProjectUsersMenuController : SelectableMenuController
{
    public readonly IProjectUsersController ProjectUsersController;

    public ProjectUsersMenuController(ISelectableMenuData model, ISelection selection,
        ISelectionTypeController selectionTypeController,
        IProjectUsersController projectUsersController)
        : base(model, selection, selectionTypeController)
    {
        ProjectUsersController = projectUsersController;
        // Each change reruns RefreshItems at once, without a deferred call.
        ProjectUsersController.Users.OnCollectionModified += RefreshItems;

        InitializeSorters();
        RefreshItems();
    }

    public override void Dispose()
    {
        base.Dispose();
        ProjectUsersController.Users.OnCollectionModified -= RefreshItems;
    }

    private void InitializeSorters()
    {
        // Sorters already on the model are kept, along with whichever one is chosen.
        if (Model.Sorters.Count > 0)
        {
            return;
        }

        var aZ = MenuComparer.CreateNameComparer();

        Model.Sorters.SetContents(new[] { aZ }, false);
    }

    private void RefreshItems()
    {
        // Clearing first makes each refresh a full rebuild, so removed users drop out.
        ClearItems();

        foreach (var user in ProjectUsersController.Users)
        {
            AddItem(user);
        }

        Model.Items.SetContents(Items, false);
    }

    private void AddItem(ProjectUserViewItem user)
    {
        // Users with no permissions are not shown.
        if (user.User.Permissions == UserAccessPermissions.None)
        {
            // A skipped user gets no item, so it cannot be selected from this menu.
            return;
        }

        // The email is the title and the permission name is the subtitle.
        var data = new SelectableMenuItemData(user.User.Email, user.User.Permissions.ToString(), user, IsSelected(user));

        data.OnClick += OnDataClick;
        data.OnDoubleClick += OnDataDoubleClick;
        Items.Add(data);
    }
}
