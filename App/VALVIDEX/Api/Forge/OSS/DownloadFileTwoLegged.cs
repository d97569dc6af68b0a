/*
 * Uses the same two-step flow as the data variant, but passes the signed URL to
 * DownloadSignedFile, which writes the object to FilePath via ForgeApi.DownloadFile. Even when
 * FilePath already exists, the signed-URL request is still made before the download completes at
 * once.
 */
using System;
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public class DownloadFileTwoLegged : DownloadRequest<Action>
    {
        private readonly string FilePath;
        
        public readonly string BucketKey;
        public readonly string ObjectId;

        /// <summary>
        /// The base URL is empty, so the identity for a blank signed URL is
        /// "DownloadFileTwoLegged()".
        /// </summary>
        public DownloadFileTwoLegged(string filePath, string bucketKey, string objectId) : base(string.Empty)
        {
            FilePath = filePath;
            BucketKey = bucketKey;
            ObjectId = objectId;
        }
        
        public override void MakeRequest(Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation)
        {
            SignedDownload request = new SignedDownload(BucketKey, ObjectId);
            request.MakeRequest((SignedUrl signedUrl) =>
                {
                    string signedData = signedUrl.URL;
                    // A blank URL ends the request here with onEmpty, which must be non-null, and
                    // no file is written.
                    if (string.IsNullOrWhiteSpace(signedData))
                    {
                        onEmpty(new ApiEmptyResponse(this.ToString()));
                        return;
                    }

                    DownloadSignedFile downloadRequest = new DownloadSignedFile(FilePath, signedData);
                    downloadRequest.MakeRequest(onComplete, onError, onEmpty, onProgress, cancellation);
                },
                onError, onEmpty);
        }
    }
}
