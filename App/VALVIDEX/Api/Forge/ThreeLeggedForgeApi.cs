/*
 * API client whose requests authenticate with a three-legged token and then declare JSON for both
 * Accept and Content-Type.
 */
using System.Collections;
using UnityEngine.Networking;

namespace VALVIDEX.Api.Forge
{
    public class ThreeLeggedForgeApi : BaseApi<ThreeLeggedForgeApi>
    {
        public readonly IAuthenticationApi Token;
        
        public ThreeLeggedForgeApi(ICoroutineRunner coroutineHost, IThreeLeggedToken token) : base(coroutineHost)
        {
            Token = token;
        }

        protected override IEnumerator AddHeaders(UnityWebRequest operation)
        {
            // Authentication is awaited before the JSON headers are set.
            yield return Authenticate(operation);
            operation.SetRequestHeader("Accept", "application/json");
            operation.SetRequestHeader("Content-Type", "application/json");
        }

        protected override IEnumerator Authenticate(UnityWebRequest operation)
        {
            // Waits one frame before the token is applied to the request.
            yield return null;
            // The token receives the "Bearer {0}" pattern for its value.
            Token.Authenticate(operation, "Bearer {0}");
        }
    }
}
