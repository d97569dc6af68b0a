/*
 * Wraps a ProjectUser for collection views and selection. Its email is the name, its permissions
 * form the type, and the thumbnail is built on each access from the shared static texture.
 */
namespace Lorsania.Builder
{
	public class ProjectUserViewItem : ICollectionViewItemData, ISelectable
	{
		public readonly ProjectUser User;

		public string Name => User.Email;

		public ISelectable Selectable => this;
		public string SelectableName => Name;
		public string SelectableType => $"Project {User.Permissions}";

		public static UnityEngine.Texture2D DefaultThumbnail { get; set; }

		IThumbnail ICollectionViewItemData.Thumbnail => new SyncThumbnail(DefaultThumbnail);

		public ProjectUserViewItem(ProjectUser user)
		{
			User = user;
		}
	}
}
