/*
 * Downloads the already signed Url into memory through ForgeApi.DownloadBuffer with no query
 * parameters, passing the bytes, progress and cancellation straight through.
 */
using System;
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public class DownloadSignedData : DownloadRequest<Action<byte[]>>
    {
        public DownloadSignedData(string signedUrl) : base(signedUrl)
        {
        }
        
        public override void MakeRequest(Action<byte[]> onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation)
        {
            // ForgeApi.Instance must exist, and no bearer token is added.
            ForgeApi.Instance.DownloadBuffer(Url, null, onComplete, onError, onEmpty, onProgress, cancellation);
        }
    }
}
