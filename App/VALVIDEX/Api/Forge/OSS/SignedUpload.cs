/*
 * Posts a signedupload request for one object and reads the reply as SignedUrl.
 */
namespace VALVIDEX.Api.Forge.OSS
{
	public class SignedUpload : TwoLeggedForgeApiRequest<SignedUrl>
	{
		public SignedUpload(string bucketKey, string objectKey)
		{
			Body = new RequestBody()
			{
				action = TwoLeggedAction.signedupload,
				bucketKey = bucketKey,
				objectKey = objectKey
			};
		}
	}
}
