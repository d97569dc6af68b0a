using System;

namespace TELSANIA.Resources
{
	/// <summary>
	/// Thumbnail for a resource library item; all behaviour comes from the base class.
	/// </summary>
	public class ResourceThumbnail: CloudModelThumbnail<ResourceData>, IDisposable
	{
		public ResourceThumbnail( IResourceLibrary library, ResourceData data ) : base( library, data ) { }
	}
}
