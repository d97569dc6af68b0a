/*
 * Holds one user row's data; a null callback disables or hides its control.
 */
using System;

namespace Lorsania.Builder
{
	public class ProjectUserItemData
	{
		public string labelName;
		public UserAccessPermissions permissions;
		public Action<UserAccessPermissions> onPermissionsChanged;
		public Action onDelete;
	}
}
