/*
 * Runs requests to the two-legged endpoint. Before each send it runs Authenticate, which waits one
 * frame and passes the request to Token with a "Bearer {0}" pattern, then sets JSON Accept and
 * Content-Type headers.
 */
using System.Collections;
using UnityEngine.Networking;

namespace VALVIDEX.Api.Forge
{
    public class TwoLeggedForgeApi : BaseApi<TwoLeggedForgeApi>
    {
        /// <summary>
        /// Set once from the IMainToken given to the constructor and used for every request of this
        /// instance.
        /// </summary>
        public readonly IAuthenticationApi Token;

        public TwoLeggedForgeApi(ICoroutineRunner coroutineHost, IMainToken mainToken) : base(coroutineHost)
        {
            Token = mainToken;
        }

        protected override IEnumerator AddHeaders(UnityWebRequest operation)
        {
            yield return Authenticate(operation);
            operation.SetRequestHeader("Accept", "application/json");
            operation.SetRequestHeader("Content-Type", "application/json");
        }

        protected override IEnumerator Authenticate(UnityWebRequest operation)
        {
            yield return null;
            Token.Authenticate(operation, "Bearer {0}");
        }
    }
}
