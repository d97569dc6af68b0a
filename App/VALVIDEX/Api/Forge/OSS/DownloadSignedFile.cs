/*
 * Downloads the signed Url to FilePath through ForgeApi.DownloadFile, which completes at once
 * without a request if FilePath already exists.
 */
using System;
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public class DownloadSignedFile : DownloadRequest<Action>
    {
        private readonly string FilePath;

        public DownloadSignedFile(string filePath, string signedUrl) : base(signedUrl)
        {
            FilePath = filePath;
        }
        
        public override void MakeRequest(Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation)
        {
            // The temp file, the move and the cleanup are all handled inside DownloadFile.
            ForgeApi.Instance.DownloadFile(FilePath, Url, null, onComplete, onError, onEmpty, onProgress, cancellation);
        }
    }
}
