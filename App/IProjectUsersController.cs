/*
 * Holds the project's users as an observable list, adds users by email with the given permissions,
 * and removes the chosen users.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Lorsania.Builder;

public interface IProjectUsersController
{
    IEventfulList<ProjectUserViewItem> Users { get; }
    void AddProjectUsers(List<string> userEmails, UserAccessPermissions permissions);
    void RemoveUsers(IEnumerable<ProjectUserViewItem> users);
}
