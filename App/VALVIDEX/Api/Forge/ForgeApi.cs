/*
 * Runs plain requests, such as the signed download URLs used by DownloadSignedData and
 * DownloadSignedFile. Before each send it waits one frame in Authenticate, which adds no
 * credential, then sets JSON Accept and Content-Type headers.
 */
using System.Collections;
using UnityEngine.Networking;

namespace VALVIDEX.Api.Forge
{
    public class ForgeApi : BaseApi<ForgeApi>
    {
        public ForgeApi(ICoroutineRunner coroutineHost) : base(coroutineHost) { }

        protected override IEnumerator AddHeaders(UnityWebRequest operation)
        {
            yield return Authenticate(operation);
            operation.SetRequestHeader("Accept", "application/json");
            operation.SetRequestHeader("Content-Type", "application/json");
        }

        protected override IEnumerator Authenticate(UnityWebRequest operation)
        {
            yield return null;
        }
    }
}
