/*
 * Posts a signeduploadcomplete request that sends the uploadKey along with the bucket and object
 * keys, and reads the stored object's details into Result.
 */
namespace VALVIDEX.Api.Forge.OSS
{
    public class SignedUploadComplete : TwoLeggedForgeApiRequest<SignedUploadComplete.Result>
    {
        public SignedUploadComplete(string uploadKey, string bucketKey, string objectKey)
        {
            Body = new RequestBody()
            {
                action = TwoLeggedAction.signeduploadcomplete,
                bucketKey = bucketKey,
                objectKey = objectKey,
                uploadKey = uploadKey
            };
        }

        public class Result
        {
	        public string bucketKey { get; set; }
	        public string objectId { get; set; }
	        public string objectKey { get; set; }
	        /// <summary>
	        /// size is an int, so it can hold at most 2,147,483,647.
	        /// </summary>
	        public int size { get; set; }
	        public string contentType { get; set; }
	        public string location { get; set; }
        }
    }
}
