/*
 * Passes added email addresses on to subscribers and builds the updated project user list for
 * them.
 */
using System;
using System.Collections.Generic;

namespace Lorsania.Builder
{
	public class ProjectUsersUtilities : IProjectUsersUtilities
	{
		public event Action<List<string>, UserAccessPermissions> OnUsersAdded = (a, b) => { };

		public void UsersAdded(List<string> updatedEmails, UserAccessPermissions permissions)
		{
			OnUsersAdded(updatedEmails, permissions);
		}

		public bool TryAddUsers(string creatorEmail, List<string> addedEmails, UserAccessPermissions addedPermissions, Dictionary<string, ProjectUser> previousUsers, out List<ProjectUser> newUsers)
		{
			newUsers = null;

			foreach (string edited in addedEmails)
			{
				string lower = edited.ToLower();

				if (creatorEmail == lower)
					continue;

				if (previousUsers.TryGetValue(lower, out ProjectUser user) && (user.Permissions == addedPermissions))
					continue;

				if (newUsers == null)
					newUsers = new List<ProjectUser>(previousUsers.Values);
				// A user already present with other permissions is removed and then
				// added again with the new permissions.
				if (previousUsers.ContainsKey(lower))
					newUsers.Remove(user);
				newUsers.Add(new ProjectUser(lower) { Permissions = addedPermissions });
			}

			return newUsers != null;
		}
	}
}
