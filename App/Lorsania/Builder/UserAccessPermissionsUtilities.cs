/*
 * Maps user access permissions to and from a dropdown in which index 0 is Editor (read and write),
 * 1 is Viewer (read), and 2, added only for Admin, is Creator.
 */
using TMPro;
using UnityEngine.UI;

namespace Lorsania.Builder
{
	public static class UserAccessPermissionsUtilities
	{
		public static string[] Options = new string[]
		{
			"Editor",
			"Viewer"
		};

		/// <summary>
		/// Relies on the enum's numeric order: any value at or above Read can read, and any value
		/// at or above ReadAndWrite can write.
		/// </summary>
		public static bool CanRead(this UserAccessPermissions permissions)
		{
			return permissions >= UserAccessPermissions.Read;
		}

		public static bool CanWrite(this UserAccessPermissions permissions)
		{
			return permissions >= UserAccessPermissions.ReadAndWrite;
		}

		/// <summary>
		/// Clearing first also removes a Creator option added earlier, so the dropdown restarts
		/// with two options, set to Editor.
		/// </summary>
		public static void InitialiseUserAccessDropdown(TMP_Dropdown dropdown)
		{
			dropdown.ClearOptions();
			dropdown.options.Add(new TMP_Dropdown.OptionData("Editor"));
			dropdown.options.Add(new TMP_Dropdown.OptionData("Viewer"));
			dropdown.value = 0;
		}

		public static void SetUserAccessDropdown(TMP_Dropdown dropdown, UserAccessPermissions permissions)
		{
			switch (permissions)
			{
				case UserAccessPermissions.Admin:
					{
						// Listeners are removed before the value changes, so selecting Creator
						// reports nothing. The option is appended only when just the two standard
						// options exist, and the dropdown is widened and locked.
						dropdown.onValueChanged.RemoveAllListeners();
						if (dropdown.options.Count == 2)
						{
							dropdown.options.Add(new TMP_Dropdown.OptionData("Creator"));
							LayoutElement layout = dropdown.GetComponent<LayoutElement>();
							layout.minWidth = layout.preferredWidth = 78;
						}
						dropdown.value = 2;
						dropdown.interactable = false;
						break;
					}
				case UserAccessPermissions.Read:
					{
						dropdown.value = 1;
						dropdown.interactable = true;
						break;
					}
				case UserAccessPermissions.ReadAndWrite:
				default:
					{
						dropdown.value = 0;
						dropdown.interactable = true;
						break;
					}
			}
		}

		/// <summary>
		/// Admin, like any value other than Read, gives index 0.
		/// </summary>
		public static int GetOptionIndex(this UserAccessPermissions permissions)
		{
			return permissions == UserAccessPermissions.Read ? 1 : 0;
		}

		public static UserAccessPermissions GetUserAccessPermissions(TMP_Dropdown dropdown)
		{
			return GetUserAccessPermissions(dropdown.value);
		}

		/// <summary>
		/// Index 2 (Creator), like any index other than 1, maps to ReadAndWrite.
		/// </summary>
		public static UserAccessPermissions GetUserAccessPermissions(this int optionIndex)
		{
			return optionIndex == 1 ? UserAccessPermissions.Read : UserAccessPermissions.ReadAndWrite;
		}
	}
}
