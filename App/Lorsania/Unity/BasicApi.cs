/*
 * Wraps UnityWebRequest calls for subclasses: each request goes through Download, which adds the
 * authorization and JSON headers, sends it, and returns it only when it succeeded with a non-empty
 * body; otherwise it logs and returns null. DownloadDictionary and DownloadTexture build on
 * Download to turn the body into a JSON dictionary or a texture. GetThumbnail fetches an image by
 * URL through that chain and disposes the request afterwards. Sign-in state is delegated entirely
 * to the authentication object held in Token.
 */
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using AsyncAwaitUtil;
using MiniJSON;
using UnityEngine;
using UnityEngine.Networking;

namespace Lorsania.Unity
{
    public abstract class BasicApi : IBasicApi
    {
        protected readonly IAuthenticationApi Token;

        public BasicApi(IAuthenticationApi token) => Token = token;

        public bool Authenticated => Token.IsAuthenticated();

        public void SignIn() => Token.BeginAuthentication();
        public void SignOut() => Token.ClearToken();

        /// <summary>
        /// Hands the request and a Bearer format pattern with a {0} placeholder to the token
        /// object; overriding this changes the authorization for every call made through
        /// AddHeaders.
        /// </summary>
        protected virtual void Authenticate(UnityWebRequest webRequest)
            => Token.Authenticate(webRequest, "Bearer {0}");

        protected virtual void AddHeaders(UnityWebRequest webRequest)
        {
            Authenticate(webRequest);
            webRequest.SetRequestHeader("Accept", "application/json");
            webRequest.SetRequestHeader("Content-Type", "application/json");
        }

        protected virtual async Task<UnityWebRequest> Download(UnityWebRequest webRequest)
        {
            // Captured before sending so the log lines name the method and URI of the request.
            var url = $"{webRequest.method}: {webRequest.uri}";
            AddHeaders(webRequest);

            await webRequest.SendWebRequest();

            switch (webRequest.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError($"{url}: Rest call yielded error {webRequest.error}: " +
                                   $"errorCode {webRequest.responseCode}: errorMessage {webRequest.downloadHandler.text}");
                    return null;

                default:
                    if (webRequest.downloadedBytes == 0)
                    {
                        Debug.LogWarning($"{url}: Rest call yielded NO result");
                        return null;
                    }
                    break;
            }

            return webRequest;
        }

        protected virtual async Task<Dictionary<string, object>> DownloadDictionary(UnityWebRequest webRequest)
        {
            webRequest = await Download(webRequest);
            if (webRequest == null)
                return null;

            // The downloaded bytes are decoded as UTF-8, and the as cast yields null when the JSON
            // top level is not an object, for example an array.
            return Json.Deserialize(Encoding.UTF8.GetString(webRequest.downloadHandler.data)) as Dictionary<string, object>;
        }

        protected virtual async Task<Texture2D> DownloadTexture(UnityWebRequest webRequest)
        {
            // Passing false asks for a texture that is not kept readable on the CPU.
            var downloadHandler = new DownloadHandlerTexture(false);
            webRequest.downloadHandler = downloadHandler;
            webRequest = await Download(webRequest);
            if (webRequest == null)
                return null;

            return downloadHandler.texture;
        }

        public async Task<Texture2D> GetThumbnail(string thumbnailHref)
        {
            using var webRequest = UnityWebRequest.Get(thumbnailHref);
            return await DownloadTexture(webRequest);
        }
    }

}
