using System;
using UnityEngine;

namespace TELSANIA.Resources
{
	/// <summary>
	/// Thumbnail for a resource library item (from the base class), or for a bucket object whose
	/// thumbnail the resource loader keeps at a local path.
	/// </summary>
	public class ResourceThumbnail: CloudModelThumbnail<ResourceData>, IDisposable
	{
		public ResourceThumbnail( IResourceLibrary library, ResourceData data ) : base( library, data ) { }

		public readonly string BucketKey;
		public readonly string ObjectKey;
		public readonly string LocalPath;

		public ResourceThumbnail( string bucketKey, string objectKey, string localPath ) : base( null, null )
		{
			BucketKey = bucketKey;
			ObjectKey = objectKey;
			LocalPath = localPath;
		}

		public override bool GetThumbnail( Action<Texture2D> onThumbnail )
		{
			if ( base.GetThumbnail( onThumbnail ) )
				return true;
			if ( Data != null || !FileUtilities.Exists( LocalPath ) )
				return false;
			var texture = new Texture2D( 2, 2 );
			texture.LoadImage( System.IO.File.ReadAllBytes( LocalPath ) );
			SetThumbnail( texture );
			return true;
		}
	}
}
