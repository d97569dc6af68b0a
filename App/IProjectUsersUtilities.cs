/*
 * Builds new project users from emails and permissions, and announces which users were added.
 */
using System;
using System.Collections.Generic;

public interface IProjectUsersUtilities
{
    event Action<List<string>, UserAccessPermissions> OnUsersAdded;

    void UsersAdded(List<string> updatedEmails, UserAccessPermissions permissions);
    /// <summary>
    /// Returns success as a bool and the built users through newUsers. It also takes the creator's
    /// email and the existing users keyed by string.
    /// </summary>
    bool TryAddUsers(string creatorEmail, List<string> addedEmails, UserAccessPermissions addedPermissions, Dictionary<string, ProjectUser> previousUsers, out List<ProjectUser> newUsers);
}
