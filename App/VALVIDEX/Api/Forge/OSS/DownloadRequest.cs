/*
 * Base for downloads that adds progress reporting and cancellation to MakeRequest.
 */
using System.Threading;

namespace VALVIDEX.Api.Forge.OSS
{
    public abstract class DownloadRequest<T> : BaseRequest<T>
    {
        public DownloadRequest(string url) : base(url)
        {
        }

        /// <summary>
        /// Sealed, so the short form always forwards with no progress callback and a token that is
        /// never cancelled.
        /// </summary>
        public sealed override void MakeRequest(T onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty)
        {
            this.MakeRequest(onComplete, onError, onEmpty, null, default);
        }

        public abstract void MakeRequest(T onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, ApiProgressAction onProgress, CancellationToken cancellation);
    }
}
