/*
 * Lets a user type one or more email addresses, pick a permission and submit them with the button
 * or the input's submit event. Submitting parses the text, raises the users-added notification
 * through the injected utilities and clears the input. Whether the controls are usable depends on
 * an external flag and on the current user's write permission, and feature enforcement is applied
 * again after each change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Lorsania.Builder
{
	public class AddProjectUserField : MonoBehaviour, IAddProjectUserField
	{
		[field: SerializeField]
		public TMP_InputField AddUserInput { get; private set; }

		[field: SerializeField]
		public TMP_Dropdown PermissionDropdown { get; private set; }

		[field: SerializeField]
		public Button AddUserButton { get; private set; }

		[Inject]
		private readonly ICurrentProjectUserPermissions CurrentProjectUserPermissions;

		[Inject]
		private readonly IProjectUsersUtilities ProjectUsersUtilities;

		private bool _isInteractable = true;

		protected virtual void Awake()
		{
			AddUserButton.onClick.AddListener(() => { TrySubmitUsers(); });
			AddUserInput.onSubmit.AddListener((string text) => { TrySubmitUsers(); });

			UserAccessPermissionsUtilities.InitialiseUserAccessDropdown(PermissionDropdown);

			// Keeps the controls in step with the current user's permissions; the matching
			// unsubscribe in OnDestroy stops callbacks from reaching a destroyed object.
			CurrentProjectUserPermissions.InvokeAndRegisterOnValueChanged(RefreshInteractableStates);

			EnforceFeature();
		}

		protected virtual void OnDestroy()
		{
			CurrentProjectUserPermissions.OnValueChanged -= RefreshInteractableStates;
		}

		#region Feature
		private Feature Feature => Features.ProjectUsers;

		private void EnforceFeature()
		{
			FeatureEnforcer.Enforce(Feature, AddUserButton);
			FeatureEnforcer.Enforce(Feature, PermissionDropdown);
			FeatureEnforcer.Enforce(Feature, AddUserInput);
		}
		#endregion

		#region Actions
		public bool TrySubmitUsers()
		{
			var emailAddresses = UserEmails.GetValidEmailAddresses(AddUserInput.text);
			if (emailAddresses.IsNullOrEmpty())
				return false;

			var permissions = UserAccessPermissionsUtilities.GetUserAccessPermissions(PermissionDropdown);

			ProjectUsersUtilities.UsersAdded(emailAddresses, permissions);

			AddUserInput.text = "";

			return true;
		}
		#endregion

		#region Interactable

		public void SetInteractable(bool isInteractable)
		{
			_isInteractable = isInteractable;
			RefreshInteractableStates();
		}

		private void RefreshInteractableStates()
		{
			// Controls are enabled only when the external flag is set and the current permissions
			// allow writing, and enforcing the feature afterwards applies on top of that result.
			bool isInteractable = _isInteractable && CurrentProjectUserPermissions.Value.CanWrite();
			AddUserButton.SetInteractable(isInteractable);
			AddUserInput.SetInteractable(isInteractable);
			PermissionDropdown.SetInteractable(isInteractable);
			EnforceFeature();
		}
		#endregion Interactable
	}
}
