/*
 * Removes users from the project. Only users whose record allows deletion for the current user id,
 * read from the main token, are offered. The remaining users go to the users controller in a
 * single call.
 */
using System.Collections.Generic;
using Zenject;
using Lorsania.Builder;

public class ProjectUserDeleteController : DeleteHandler<ProjectUserViewItem>, IProjectUserDeleteController
{
    private readonly IProjectUsersController ProjectUsersController;
    
    private readonly IMainToken MainToken;

    public override DeletePriority Priority => DeletePriority.ProjectUsers;
    public override Feature Feature => Features.ProjectUsers;
    protected override string DeleteVerb => "Remove";

    public ProjectUserDeleteController(IDeleteManager deleteManager, IProjectUserSelection projectUserSelection, IProjectUsersController projectUsersController
        , IMainToken mainToken) : base(deleteManager, projectUserSelection)
    {
        ProjectUsersController = projectUsersController;
        MainToken = mainToken;
    }

    public override IEnumerable<ProjectUserViewItem> FilterDeletableItems(IEnumerable<ProjectUserViewItem> users)
    {
        // The id is read once per filter pass; if no listed user passes CanBeDeleted, the request
        // ends without a dialog and the callback gets false.
        var currentUserEmail = MainToken.GetUserId();
        foreach (var user in users)
        {
            if (user.User.CanBeDeleted(currentUserEmail))
            {
                yield return user;
            }
        }
    }

    protected override void OnDelete(IEnumerable<ProjectUserViewItem> users)
    {
        // The whole filtered sequence goes in one call rather than one call per user.
        ProjectUsersController.RemoveUsers(users);
    }
}
