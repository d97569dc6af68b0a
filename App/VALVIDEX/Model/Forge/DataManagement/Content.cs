/*
 * Entry in a folder listing; it counts as a folder when its basic type is "folders".
 */
namespace VALVIDEX.Model.Forge.DataManagement
{
	public class Content : BaseItem<Content>
	{
		public const string FolderType = "folders";

		private Content _parentContent;

		public Content ParentContent
		{
			get
			{
				return _parentContent;
			}
			set
			{
				_parentContent = value;
				// Needs a non-null parent. The Folder is copied at the moment of setting, so later
				// changes to the parent's Folder are not picked up.
				Folder = _parentContent.Folder;
			}
		}

		public Folder Folder { get; set; }

		public Content()
		{
		}

		public Content(string id, string name, string basicType, string extendedType)
			: base(id, name, basicType, extendedType)
		{
		}

		public virtual bool IsFolder()
		{
			return _basicType == "folders";
		}
	}
}
