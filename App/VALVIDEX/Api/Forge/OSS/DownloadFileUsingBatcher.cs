/*
 * Adapts a file download to the signed-URL batcher: MakeRequest queues the bucket object and, when
 * a URL arrives, hands it along with the target path to DownloadSignedFile, passing every callback
 * and the cancellation token through.
 */
using VALVIDEX.Api;
using System;
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public class DownloadFileUsingBatcher : DownloadRequest<Action>
    {
        readonly string FilePath;
        public readonly string BucketKey;
        public readonly string ObjectId;
        public readonly SignedDownloadBatcher Batcher;

        public DownloadFileUsingBatcher(string filePath, string bucketKey, string objectId, SignedDownloadBatcher batcher) : base(string.Empty)
        {
            FilePath = filePath;
            BucketKey = bucketKey;
            ObjectId = objectId;
            Batcher = batcher;
        }

        public override void MakeRequest(Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation)
        {
            Batcher.QueueBucketObject(BucketKey, ObjectId, url =>
            {
                // The batcher passes null for failed or missing objects, and that is reported
                // through onEmpty rather than onError.
                if (string.IsNullOrWhiteSpace(url))
                {
                    onEmpty(new ApiEmptyResponse(ToString()));
                    return;
                }

                new DownloadSignedFile(FilePath, url).MakeRequest(onComplete, onError, onEmpty, onProgress, cancellation);
            });
        }
    }
}
