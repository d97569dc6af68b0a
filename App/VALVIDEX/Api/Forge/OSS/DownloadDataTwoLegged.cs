/*
 * Fetches an object's bytes in two steps: SignedDownload asks the two-legged API for a signed URL,
 * then DownloadSignedData downloads that URL into memory through ForgeApi. Errors and empty
 * replies from the first step go straight to the caller's callbacks; progress and cancellation
 * apply only to the second step.
 */
using System;
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public class DownloadDataTwoLegged : DownloadRequest<Action<byte[]>>
    {
        public readonly string BucketKey;
        public readonly string ObjectId;

        /// <summary>
        /// Url stays empty, so ToString gives "DownloadDataTwoLegged()".
        /// </summary>
        public DownloadDataTwoLegged(string bucketKey, string objectId) : base(string.Empty)
        {
            BucketKey = bucketKey;
            ObjectId = objectId;
        }
        
        public override void MakeRequest(Action<byte[]> onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation)
        {
            SignedDownload request = new SignedDownload(BucketKey, ObjectId);
            request.MakeRequest((SignedUrl signedUrl) =>
                {
                    string signedData = signedUrl.URL;
                    // A null, empty or whitespace URL is reported as empty. onEmpty is invoked
                    // without a null check here, so it must be supplied.
                    if (string.IsNullOrWhiteSpace(signedData))
                    {
                        onEmpty(new ApiEmptyResponse(this.ToString()));
                        return;
                    }

                    DownloadSignedData downloadRequest = new DownloadSignedData(signedData);
                    downloadRequest.MakeRequest(onComplete, onError, onEmpty, onProgress, cancellation);
                },
                onError, onEmpty);
        }
    }
}
