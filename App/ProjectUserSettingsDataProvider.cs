/*
 * Fills the user info panel for one or more selected project users. Email, permissions and
 * editability are gathered as mixed values, so agreement across the selection gives one value and
 * disagreement gives none. Changes made in the permissions dropdown are written to every selected
 * user who may be edited, and the full user set is then pushed back to the project controller. A
 * single remove action is offered for the users the delete controller accepts.
 */
using System.Collections.Generic;
using System.Linq;
using Deets;
using Lorsania.Builder;

public class ProjectUserSettingsDataProvider : IInspectorDataProvider
{
	private readonly IProjectControllerPC ProjectController;
	private readonly IProjectUserDeleteController ProjectUsersDeleteController;
	private readonly ICurrentProjectUserPermissions CurrentProjectUserPermissions;
	private readonly FieldDataProvider<ProjectUserViewItem, string> EmailProvider;
	private readonly FieldDataProvider<ProjectUserViewItem, UserAccessPermissions> PermissionsProvider;
	private readonly FieldDataProvider<ProjectUserViewItem, bool> CanEditUserProvider;
	private readonly string CurrentUserEmail;

	public Feature Feature => Features.ProjectUsers;
	
	public ProjectUserSettingsDataProvider(
		IProjectControllerPC projectController,
		IProjectUserDeleteController projectUsersDeleteController,
		ICurrentProjectUserPermissions currentProjectUserPermissions,
		IMainToken mainToken)
	{
		ProjectController = projectController;
		this.ProjectUsersDeleteController = projectUsersDeleteController;
		this.CurrentProjectUserPermissions = currentProjectUserPermissions;
		// The id returned by the token is compared with user emails in CanEditUser, so current
		// users cannot change their own permissions.
		CurrentUserEmail = mainToken.GetUserId();
		
		EmailProvider = new FieldDataProvider<ProjectUserViewItem, string>(user => user.User.Email);
		PermissionsProvider = new FieldDataProvider<ProjectUserViewItem, UserAccessPermissions>(user => user.User.Permissions);
		CanEditUserProvider = new FieldDataProvider<ProjectUserViewItem, bool>(CanEditUser);
	}

	#region IInspectorDataProvider Implementation

	public void ProvideData(InspectorData data)
	{
		if(data.Targets.TryConvertAny(out List<ProjectUserViewItem> selectedUsers))
		{
			ProjectUserSettingsData settings = data.GetOrCreate<ProjectUserSettingsData>().Value;
			// When the selected users have different emails, the mixed value's string form is what
			// the panel shows.
			settings.Email = EmailProvider.GatherMixedValue(selectedUsers).ToString();
			settings.Permissions = CreatePermissionsDropdown(selectedUsers);
			// If enforcement returns a restriction for this feature, both the email and the
			// permissions fields are made read-only.
			FeatureEnforcer.Enforce(Feature, settings)?.AddReadonly(nameof(ProjectUserSettingsData.Email)).AddReadonly(nameof(ProjectUserSettingsData.Permissions));
			
			ProvideDeleteAction(settings, selectedUsers);
		}
	}

	#endregion

	#region Inspector

	private DropdownFieldData CreatePermissionsDropdown(List<ProjectUserViewItem> selectedUsers)
	{
		MixedValue<UserAccessPermissions> permissionValue = PermissionsProvider.GatherMixedValue(selectedUsers);
		
		//If all users are the creator, give the no value as an option
		if (permissionValue.TryGetValue(out var value) && value == UserAccessPermissions.Creator)
			return new DropdownFieldData(0, new[] { "Creator" }, "No Value") { DataIsInteractable = { Value = false } };
		
		// An index of -1 means the selection holds mixed permissions, and the dropdown then shows
		// "~".
		var index = permissionValue.TryGetValue(out var permissions) ? permissions.GetOptionIndex() : -1;
		DropdownFieldData data = new DropdownFieldData(index, UserAccessPermissionsUtilities.Options, "~");
		bool canEdit = CurrentProjectUserPermissions.Value.CanWrite();
		
		// Editing first needs write access for the current user. If the selected users all share
		// one editability result, that result decides; if it is mixed, editing stays enabled and
		// OnPermissionsDropdownChanged skips the users who may not be edited.
		if(canEdit && CanEditUserProvider.GatherMixedValue(selectedUsers).TryGetValue(out var canEditVal))
			canEdit = canEditVal;
		
		data.DataIsInteractable.Value = canEdit;
		
		if(canEdit)
			data.SelectedIndex.OnValueChangedTo += optionIndex => OnPermissionsDropdownChanged(optionIndex, selectedUsers);
		
		return data;
	}

	private void ProvideDeleteAction(ProjectUserSettingsData settings, List<ProjectUserViewItem> selectedUsers)
	{
		// The label reads "Remove 1 User" for one user and "Remove 3 Users" for three. With zero
		// deletable users it reads "Remove 0 Users" and has no callback.
		var count = ProjectUsersDeleteController.FilterDeletableItems(selectedUsers).Count();
		var name = count == 1 ? $"Remove {count} User" : $"Remove {count} Users";
		NamedAction item = new (name, count > 0 ? () => ProjectUsersDeleteController.RequestDelete(selectedUsers) : null);
		FeatureEnforcer.Enforce(Feature, ref item);

		settings.Actions.SetContents(Collections.WrapInArray(item), false);
	}

	private void OnPermissionsDropdownChanged(int optionIndex, List<ProjectUserViewItem> selectedUsers)
	{
		UserAccessPermissions userPermissions = optionIndex.GetUserAccessPermissions();
		// The update starts from every user already in the project, so users outside the selection
		// keep their current permissions.
		var projectUserData = new ProjectUsersData(ProjectController.ProjectData.EmailToUser.Values);

		foreach (ProjectUserViewItem user in selectedUsers)
		{
			if(CanEditUser(user))
				projectUserData.SetPermissions(user.User.Email, userPermissions);
		}
		
		ProjectController.SetCurrentProjectUsers(projectUserData);
	}

	private bool CanEditUser(ProjectUserViewItem user)
	{
		// Creators and the signed-in user are never editable.
		return user.User.Permissions != UserAccessPermissions.Creator && user.User.Email != CurrentUserEmail;
	}

	#endregion
}
