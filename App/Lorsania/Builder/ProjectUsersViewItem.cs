/*
 * Binds one recycled list row to a user's data: the label, the permission dropdown and the delete
 * button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsania.Builder
{
	public class ProjectUsersViewItem : RecyclingListViewItem, IProjectUsersViewItem
	{
		[field: SerializeField]
		public TBInputLabel Label { get; private set; }
		[field: SerializeField]
		public TMP_Dropdown PermissionsDropdown { get; private set; }
		[field: SerializeField]
		public Button DeleteButton { get; private set; }

		#region Feature
		private Feature Feature => Features.ProjectUsers;
		#endregion

		protected virtual void Awake()
		{
			UserAccessPermissionsUtilities.InitialiseUserAccessDropdown(PermissionsDropdown);
		}

		public void Set(ProjectUserItemData data)
		{
			Label.text = data.labelName;
			// Rows are reused, so the previous data's listeners are removed before the new value
			// is set; this keeps that set from reporting a change for the old user and leaves only
			// this data's callbacks attached.
			PermissionsDropdown.onValueChanged.RemoveAllListeners();
			UserAccessPermissionsUtilities.SetUserAccessDropdown(PermissionsDropdown, data.permissions);
			if (data.onPermissionsChanged == null)
			{
				PermissionsDropdown.SetInteractable(false);
			}
			else
			{
				// When a callback exists, this turns the dropdown back on even after
				// SetUserAccessDropdown disabled it for the Creator level.
				PermissionsDropdown.SetInteractable(true);
				PermissionsDropdown.onValueChanged.SetListener((int index) => { data.onPermissionsChanged(UserAccessPermissionsUtilities.GetUserAccessPermissions(PermissionsDropdown)); });
			}

			DeleteButton.onClick.RemoveAllListeners();
			if (data.onDelete == null)
			{
				DeleteButton.gameObject.SetActive(false);
			}
			else
			{
				DeleteButton.gameObject.SetActive(true);
				DeleteButton.SetInteractable(true);
				DeleteButton.onClick.AddListener(() => { data.onDelete(); });
			}

			FeatureEnforcer.Enforce(Feature, PermissionsDropdown);
			FeatureEnforcer.Enforce(Feature, DeleteButton);
		}
	}
}
