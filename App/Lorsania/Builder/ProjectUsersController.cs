/*
 * Keeps an observable list of view items in step with the current project's users and writes
 * additions and removals back to the project. Project loaded, updated and user-change events all
 * lead to one refresh, which keeps existing view items per user so only changed entries are
 * replaced. Additions arrive through the users-added event of the shared utilities and use the
 * creator email cached by the latest refresh. Dispose removes the subscriptions made in the
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Lorsania.Builder
{
	public class ProjectUsersController : IDisposable, IProjectUsersController
	{
		public readonly ITenantSettings TenantSettings;
		public readonly IMainToken MainToken;
		public readonly IProjectControllerPC ProjectController;
		public readonly IProjectUserSelection Selection;
		public readonly IProjectUsersUtilities ProjectUsersUtilities;
		public readonly IUndoRedo UndoRedo;

		public IEventfulList<ProjectUserViewItem> Users { get; } = new EventfulList<ProjectUserViewItem>();
		/// <summary>
		/// Maps each user to its view item, keyed by the ProjectUser instance, so a user object
		/// that survives a refresh keeps its item.
		/// </summary>
		private readonly Dictionary<ProjectUser, ProjectUserViewItem> UserToViewItem = new Dictionary<ProjectUser, ProjectUserViewItem>();

		private string _creatorEmail;

		public ProjectUsersController(
			ITenantSettings tenantSettings,
			IMainToken mainToken,
			IProjectControllerPC projectController,
			IProjectUserSelection selection,
			IProjectUsersUtilities projectUsersUtilities,
			IUndoRedo undoRedo)
		{
			TenantSettings = tenantSettings;
			MainToken = mainToken;
			ProjectController = projectController;
			Selection = selection;
			ProjectUsersUtilities = projectUsersUtilities;
			UndoRedo = undoRedo;

			this.ProjectController.OnCurrentProjectUpdated += RefreshProjectUsers;
			this.ProjectController.OnCurrentProjectUsers += RefreshProjectUsers;

			this.ProjectUsersUtilities.OnUsersAdded += AddProjectUsers;

			// While a scene loads, the first refresh waits for the loaded event; otherwise any
			// project data already present is shown at once.
			if (ProjectController.IsLoadingScene)
			{
				ProjectController.OnCurrentProjectLoaded += RefreshProjectUsers;
			}
			else if (ProjectController.ProjectData != null)
			{
				RefreshProjectUsers(ProjectController.ProjectData);
			}
		}

		public void Dispose()
		{
			ProjectController.OnCurrentProjectLoaded -= RefreshProjectUsers;
			ProjectController.OnCurrentProjectUpdated -= RefreshProjectUsers;
			ProjectController.OnCurrentProjectUsers -= RefreshProjectUsers;

			ProjectUsersUtilities.OnUsersAdded -= AddProjectUsers;
		}

		#region Callbacks

		private void RefreshProjectUsers(ProjectData projectData, bool isLocal)
		{
			RefreshProjectUsers(projectData);
		}

		private void RefreshProjectUsers(ProjectData data)
		{
			_creatorEmail = data.CreateUserId;

			// Remove items.
			List<ProjectUser> removedUsers = ObjectPool.AcquireList<ProjectUser>();
			foreach (ProjectUser user in UserToViewItem.Keys)
			{
				if (!user.Permissions.CanRead() || !data.EmailToUser.ContainsKey(user.Email))
				{
					removedUsers.Add(user);
				}
			}
			foreach (ProjectUser user in removedUsers)
			{
				UserToViewItem.Remove(user);
			}
			ObjectPool.Release(removedUsers);

			// Add items.
			foreach (ProjectUser user in data.EmailToUser.Values)
			{
				// Users without read access get no item, and users already known keep theirs.
				if (!user.Permissions.CanRead() || UserToViewItem.ContainsKey(user))
					continue;

				UserToViewItem.Add(user, new ProjectUserViewItem(user));
			}
			Users.SetContents(UserToViewItem.Values);
		}

		#endregion

		#region Actions

		public void AddProjectUsers(List<string> userEmails, UserAccessPermissions permissions)
		{
			// Nothing changes when TryAddUsers finds no effective change; otherwise the whole new
			// list replaces the project's users and the emails of that full list are passed to
			// tenant settings.
			var previousUsers = ProjectController.ProjectData.EmailToUser;
			if (ProjectUsersUtilities.TryAddUsers(_creatorEmail, userEmails, permissions, previousUsers, out List<ProjectUser> newUsers))
			{
				ProjectController.SetCurrentProjectUsers(new ProjectUsersData(newUsers));
				this.TenantSettings.AddUsers(ProjectUser.GetEmails(newUsers));
			}
		}

		public void RemoveUsers(IEnumerable<ProjectUserViewItem> users)
		{
			var previousUsers = ProjectController.ProjectData.EmailToUser;
			string userId = MainToken.GetUserId();
			var newUsers = new List<ProjectUser>(previousUsers.Values);
			foreach (ProjectUserViewItem viewItem in users)
			{
				// A user is removed only when it can be deleted by the signed-in user id and is
				// still in the project; it is also dropped from the selection.
				if (viewItem.User.CanBeDeleted(userId) && previousUsers.ContainsKey(viewItem.User.Email))
				{
					Selection.Remove(viewItem);
					newUsers.Remove(viewItem.User);
				}
			}

			// Comparing the counts skips the write when nothing was removed.
			if (newUsers.Count != previousUsers.Count)
			{
				ProjectController.SetCurrentProjectUsers(new ProjectUsersData(newUsers));
			}
		}

		#endregion
	}
}
