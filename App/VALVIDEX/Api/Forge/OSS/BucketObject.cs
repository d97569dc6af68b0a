/*
 * Data shape for a stored object's bucket, key, id, hash, size and location.
 */
namespace VALVIDEX.Api.Forge.OSS
{
	public class BucketObject
	{
		public string bucketKey;

		public string objectKey;

		public string objectId;

		public string sha1;

		public int size;

		public string location;
	}
}
