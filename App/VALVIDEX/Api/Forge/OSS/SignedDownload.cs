/*
 * Posts a signeddownload request for one object and reads the reply as SignedUrl, whose URL the
 * two-legged download classes then fetch.
 */
namespace VALVIDEX.Api.Forge.OSS
{
    public class SignedDownload : TwoLeggedForgeApiRequest<SignedUrl>
    {
        public SignedDownload(string bucketKey, string objectKey)
        {
            Body = new RequestBody()
            {
                action = TwoLeggedAction.signeddownload,
                bucketKey = bucketKey,
                objectKey = objectKey
            };
        }
    }
}
