/*
 * Sends REST and download requests with UnityWebRequest on coroutines run by an injected host. The
 * public Get, Post, Put and Download methods build a URL from the controller and query parameters,
 * create a request with a matching handler, and start one of two RequestEnumerator coroutines.
 * Each coroutine first awaits the subclass's AddHeaders, sends, polls once per frame until done,
 * then takes at most one of three paths: the response callback, the error path (OnError plus the
 * per-call errorAction), or the empty path (OnEmptyResponse plus emptyAction). The using block
 * disposes the request when the coroutine runs to completion.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using MiniJSON;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace VALVIDEX.Api
{
    /// <summary>
    /// The self-referencing type parameter lets each subclass expose Instance typed as itself.
    /// Static members belong to each closed generic type, so ForgeApi.Instance and
    /// TwoLeggedForgeApi.Instance are separate slots.
    /// </summary>
    public abstract class BaseApi<TApi> : IDisposable where TApi : BaseApi<TApi>
    {
        /// <summary>
        /// All coroutines start and stop through this runner.
        /// </summary>
        private readonly ICoroutineRunner CoroutineHost;

        /// <summary>
        /// Instance-wide listeners that see every error or empty reply of this API, in addition to
        /// the per-call callbacks.
        /// </summary>
        public event ApiErrorAction OnError;
        public event ApiEmptyResponseAction OnEmptyResponse;
        /// <summary>
        /// Every constructor call overwrites this, so the most recently constructed TApi wins.
        /// Request classes reach the API only through this property, so the API must be constructed
        /// before they run, and the property is null after the current instance is disposed.
        /// </summary>
        public static TApi Instance { get; private set; }

        public BaseApi(ICoroutineRunner coroutineHost)
        {
            Instance = this as TApi;
            this.CoroutineHost = coroutineHost;
        }

        public virtual void Dispose()
        {
            // Only the current instance clears Instance; an older one leaves its successor in place.
            if (Instance == this) Instance = null;
        }
        
        /// <summary>
        /// Thin wrappers so helpers start and stop coroutines on the injected host.
        /// </summary>
        protected Coroutine StartCoroutine(IEnumerator coroutine)
        {
            return this.CoroutineHost.StartCoroutine(coroutine);
        }
        
        protected void StopCoroutine(Coroutine coroutine)
        {
            this.CoroutineHost.StopCoroutine(coroutine);
        }

        #region Helpers

        /// <summary>
        /// Newtonsoft maps the whole body onto T. A body that fails to parse throws out of the
        /// coroutine rather than reaching errorAction.
        /// </summary>
        private void ResponseObjectAction<T>(string responseString, Action<T> responseAction)
        {
            T response = JsonConvert.DeserializeObject<T>(responseString);
            responseAction.Invoke(response);
        }

        /// <summary>
        /// Sends a GET with the query appended, then deserializes the UTF-8 body into T before
        /// calling responseAction.
        /// </summary>
        public void Get<T>(string controller, Dictionary<string, object> queryParams, Action<T> responseAction, ApiErrorAction errorAction = null, ApiEmptyResponseAction emptyAction = null)
        {
            WithParams(controller, queryParams, (responseString) => ResponseObjectAction(responseString, responseAction), errorAction, emptyAction);
        }

        /// <summary>
        /// The object overload serializes the body with Newtonsoft.
        /// </summary>
        public void Post<T>(string controller, object body, Action<T> responseAction, ApiErrorAction errorAction = null, ApiEmptyResponseAction emptyAction = null)
        {
            WithBody("POST", controller, body, (responseString) => ResponseObjectAction(responseString, responseAction), errorAction, emptyAction);
        }

        /// <summary>
        /// This overload serializes with MiniJSON. C# picks it whenever the static type of body is
        /// Dictionary&lt;string, object&gt;.
        /// </summary>
        public void Post<T>(string controller, Dictionary<string, object> body, Action<T> responseAction, ApiErrorAction errorAction = null, ApiEmptyResponseAction emptyAction = null)
        {
            WithBody("POST", controller, body, (responseString) => ResponseObjectAction(responseString, responseAction), errorAction, emptyAction);
        }

        private void ResponseDictionaryAction(string responseString, Action<Dictionary<string, object>> responseAction)
        {
            // MiniJSON returns a nested Dictionary/List tree. The as cast gives null when the
            // top-level JSON is an array or scalar, and responseAction then receives null.
            Dictionary<string, object> response = Json.Deserialize(responseString) as Dictionary<string, object>;
            responseAction.Invoke(response);
        }

        public void Get(string controller, Dictionary<string, object> queryParams, Action<Dictionary<string, object>> responseAction, ApiErrorAction errorAction = null, ApiEmptyResponseAction emptyAction = null)
        {
            WithParams(controller, queryParams, (responseString) => ResponseDictionaryAction(responseString, responseAction), errorAction, emptyAction);
        }
        
        /// <summary>
        /// Builds the URL as the controller plus ?key=value pairs joined by &amp;, in dictionary
        /// order, each value in its ToString form with no escaping, so values must already be
        /// URL-safe. Example: "api/items" with {"page":2,"q":"x"} gives "api/items?page=2&amp;q=x".
        /// A null or empty dictionary leaves the controller unchanged.
        /// </summary>
        protected void WithParams(string controller, Dictionary<string, object> queryParams, Action<string> responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction)
        {
            string url;
            if (!queryParams.IsNullOrEmpty())
            {
                string[] queryStrings = queryParams.Select((pair) => $"{pair.Key}={pair.Value}").ToArray();
                string queryString = "?" + String.Join("&", queryStrings);
                url = controller + queryString;
            }
            else
            {
                url = controller;
            }

            // The identity only labels logs and the ApiError or ApiEmptyResponse objects, for
            // example "Get_api/items?page=2".
            string identity = $"Get_{url}";
            UnityWebRequest operation = UnityWebRequest.Get(url);
            StartCoroutine(RequestEnumerator(operation, identity, responseAction, errorAction, emptyAction));
        }

        protected void WithBody(string httpVerb, string controller, object body, Action<string> responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction)
        {
            string bodyJson = JsonConvert.SerializeObject(body);
            WithBody(httpVerb, controller, bodyJson, responseAction, errorAction, emptyAction);
        }

        protected void WithBody(string httpVerb, string controller, Dictionary<string, object> body, Action<string> responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction)
        {
            string bodyJson = Json.Serialize(body);
            WithBody(httpVerb, controller, bodyJson, responseAction, errorAction, emptyAction);
        }

        /// <summary>
        /// A null controller becomes an empty URL instead of throwing here. The body is sent as raw
        /// UTF-8 bytes; the Content-Type header comes from the subclass's AddHeaders.
        /// </summary>
        protected void WithBody(string httpVerb, string controller, string bodyString, Action<string> responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction)
        {
            string url = controller ?? "";
            // Includes the full body after a newline, so error logs show what was posted, for
            // example "POST_api/x\n{"a":1}".
            string identity = $"{httpVerb}_{url}\n{bodyString}";

            UploadHandler uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(bodyString));
            DownloadHandler downloadHandler = new DownloadHandlerBuffer();
            UnityWebRequest operation = new UnityWebRequest(url, httpVerb, downloadHandler, uploadHandler);
            StartCoroutine(RequestEnumerator(operation, identity, responseAction, errorAction, emptyAction));
        }

        /// <summary>
        /// Runs one request to completion and needs a non-null responseAction: without one it logs
        /// and ends before any header or network work.
        /// </summary>
        protected IEnumerator RequestEnumerator(UnityWebRequest operation, string identity, Action<string> responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction)
        {
            // Disposing the request also disposes its upload and download handlers, whichever
            // branch ends the coroutine.
            using (operation)
            {
                if (responseAction == null)
                {
                    Debug.LogError($"{identity}: Rest call made with no response action to call. Skipping call");
                    yield break;
                }

                // Headers, including any authentication a subclass adds, are awaited before
                // SendWebRequest because request headers can only be set before sending.
                yield return AddHeaders(operation);
                operation.SendWebRequest();

                // Checks once per frame, with no timeout beyond the request's own.
                while (!operation.isDone)
                {
                    yield return null;
                }

                // Only ConnectionError and ProtocolError count as errors here. Every other result,
                // including DataProcessingError, goes to default and is judged by the byte count.
                switch (operation.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.ProtocolError:
                        Debug.LogError($"{identity}: Rest call yielded error {operation.error}: errorCode {operation.responseCode}: errorMessage {operation.downloadHandler.text}");
                        // The ApiError is built only when someone is listening, and the
                        // instance-wide OnError fires before the per-call errorAction.
                        if (OnError != null || errorAction != null)
                        {
                            ApiError error = new ApiError(operation.responseCode, identity, operation.error, operation.downloadHandler.text, operation.GetResponseHeaders());
                            OnError?.Invoke(error);
                            errorAction?.Invoke(error);   
                        }
                        break;
                    default:
                        // A successful reply with zero bytes, such as a 204, takes the empty path,
                        // and responseAction is not called.
                        if (operation.downloadedBytes == 0)
                        {
                            Debug.LogWarning($"{identity}: Rest call yielded NO result");
                            if (OnEmptyResponse != null || emptyAction != null)
                            {
                                ApiEmptyResponse empty = new ApiEmptyResponse(identity);
                                OnEmptyResponse?.Invoke(empty);
                                emptyAction?.Invoke(empty);
                            }
                            yield break;
                        }

                        // The raw bytes are decoded as UTF-8 whatever charset the response
                        // declares.
                        string response = Encoding.UTF8.GetString(operation.downloadHandler.data);

                        responseAction.Invoke(response);
                        break;
                }
            }
        }

        #endregion

        /// <summary>
        /// Downloads into a temporary file, then moves it to filePath with
        /// FileUtilities.TryMoveAndEncryptFile. If filePath already exists, responseAction runs at
        /// once and nothing is requested, so a stale file must be deleted first to force a fresh
        /// download.
        /// </summary>
        public void DownloadFile(string filePath, string controller, Dictionary<string, object> queryParams, Action responseAction, ApiErrorAction errorAction = default, ApiEmptyResponseAction emptyAction = default, ApiProgressAction progressAction = default, CancellationToken cancellation = default)
        {
            try
            {
                string url;
                // Same query-string building as WithParams.
                if (!queryParams.IsNullOrEmpty())
                {
                    string[] queryStrings = queryParams.Select((pair) => $"{pair.Key}={pair.Value}").ToArray();
                    string queryString = "?" + String.Join("&", queryStrings);
                    url = controller + queryString;
                }
                else
                {
                    url = controller;
                }

                if (FileUtilities.Exists((LorsaniaPath)filePath))
                {
                    responseAction();
                    return;
                }

                string identity = $"Download_{url}";
                // A new GUID keeps temp names unique across concurrent downloads. Example:
                // Temp followed by 32 hex digits.
                string tempFilePath = $"{Application.temporaryCachePath}/Temp{Guid.NewGuid():N}";

                // A 256 KiB (262,144-byte) buffer goes to the custom file handler, which also
                // reports progress through progressAction.
                LorsaniaDownloadHandlerFile handler = new LorsaniaDownloadHandlerFile(new byte[1024 * 256], tempFilePath, progressAction);
                UnityWebRequest webRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, handler, null);

                // The success lambda here is never null, so the enumerator's null check cannot
                // skip a download; the caller's responseAction may be null and is invoked with ?..
                StartCoroutine(RequestEnumerator(webRequest, identity, () =>
                {
                    // The caller hears of success only after the move succeeds. A failed move
                    // becomes an ApiError with code 0 and identity "File move failed".
                    if (FileUtilities.TryMoveAndEncryptFile((LorsaniaPath)tempFilePath, (LorsaniaPath)filePath))
                    {
                        responseAction?.Invoke();
                    }
                    else
                    {
                        cleanUpTempFiles();
                        errorAction?.Invoke(new ApiError(0, "File move failed", $"Failed to move file from temp location to final location", null, null));
                        return;
                    }
                }, (error) =>
                {
                    // Errors and empty replies both run the cleanup before the caller's callback.
                    cleanUpTempFiles();
                    errorAction?.Invoke(error);
                }, (empty) =>
                {
                    cleanUpTempFiles();
                    emptyAction?.Invoke(empty);
                }, cancellation));

                // A local function capturing both paths; besides the temp file, it also tries to
                // delete whatever is at the destination path.
                void cleanUpTempFiles()
                {
                    FileUtilities.TryDeleteFile((LorsaniaPath)tempFilePath);
                    FileUtilities.TryDeleteFile((LorsaniaPath)filePath);
                }

            }
            catch (Exception e)
            {
                // Failures while setting up the request are reported with code 0, the exception
                // type name as identity and its message as Error.
                Debug.LogException(e);
                errorAction?.Invoke(new ApiError(0, e.GetType().Name, e.Message, null, null));
            }
        }

        /// <summary>
        /// Keeps the whole response in memory, using a 256 KiB starting buffer and reporting
        /// progress through progressAction.
        /// </summary>
        public void DownloadBuffer(string controller, Dictionary<string, object> queryParams, Action<byte[]> responseAction, ApiErrorAction errorAction = default, ApiEmptyResponseAction emptyAction = default, ApiProgressAction progressAction = default, CancellationToken cancellation = default)
        {
            string url;
            if (!queryParams.IsNullOrEmpty())
            {
                string[] queryStrings = queryParams.Select((pair) => $"{pair.Key}={pair.Value}").ToArray();
                string queryString = "?" + String.Join("&", queryStrings);
                url = controller + queryString;
            }
            else
            {
                url = controller;
            }

            string identity = $"Get-data_{url}";
            LorsaniaDownloadHandlerBuffer downloadHandler = new LorsaniaDownloadHandlerBuffer(new byte[1024 * 256], progressAction);
            UnityWebRequest operation = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, downloadHandler, null);
            // The lambda closes over downloadHandler, so the bytes are read after success and
            // before the using block disposes the handler.
            StartCoroutine(RequestEnumerator(operation, identity, () => responseAction.Invoke(downloadHandler.data), errorAction, emptyAction, cancellation));
        }

        /// <summary>
        /// readable asks Unity to keep a CPU-side copy so script can read the texture's pixels.
        /// </summary>
        public void DownloadTexture(bool readable, string controller, Dictionary<string, object> queryParams, Action<Texture> responseAction, ApiErrorAction errorAction = null, ApiEmptyResponseAction emptyAction = null)
        {
            string url;
            if (!queryParams.IsNullOrEmpty())
            {
                string[] queryStrings = queryParams.Select((pair) => $"{pair.Key}={pair.Value}").ToArray();
                string queryString = "?" + String.Join("&", queryStrings);
                url = controller + queryString;
            }
            else
            {
                url = controller;
            }

            string identity = $"Get_{url}";
            DownloadHandlerTexture downloadHandler = new DownloadHandlerTexture(readable: readable);
            UnityWebRequest operation = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, downloadHandler, null);
            // A default token is passed, so this request is never aborted early.
            StartCoroutine(RequestEnumerator(operation, identity, () => responseAction.Invoke(downloadHandler.texture), errorAction, emptyAction, default));
        }

        /// <summary>
        /// Uploads data with UnityWebRequest.Put. A successful reply with no body takes the empty
        /// path, so for bodiless replies emptyAction, not responseAction, is what signals success.
        /// </summary>
        public void Put(byte[] data, string controller, Dictionary<string, object> queryParams, Action responseAction, ApiErrorAction errorAction = default, ApiEmptyResponseAction emptyAction = default)
        {
            string url;
            if (!queryParams.IsNullOrEmpty())
            {
                string[] queryStrings = queryParams.Select((pair) => $"{pair.Key}={pair.Value}").ToArray();
                string queryString = "?" + String.Join("&", queryStrings);
                url = controller + queryString;
            }
            else
            {
                url = controller;
            }

            string identity = $"Put-Data_{url}";
            UnityWebRequest operation = UnityWebRequest.Put(url, data);

            StartCoroutine(RequestEnumerator(operation, identity, responseAction, errorAction, emptyAction, default));
        }

        /// <summary>
        /// This variant is for callbacks that read the handler themselves: responseAction takes no
        /// argument, the token can abort the request, DataProcessingError counts as an error, and
        /// the ApiError carries the result name where the first variant puts the body text.
        /// </summary>
        protected IEnumerator RequestEnumerator(UnityWebRequest operation, string identity, Action responseAction, ApiErrorAction errorAction, ApiEmptyResponseAction emptyAction, CancellationToken cancellation)
        {
            using (operation)
            {
                if (responseAction == null)
                {
                    Debug.LogError($"{identity}: Rest call made with no response action to call. Skipping call");
                    yield break;
                }

                yield return AddHeaders(operation);
                operation.SendWebRequest();

                while (!operation.isDone)
                {
                    yield return null;

                    // Checked after each frame's wait. Abort stops the transfer, and the loop
                    // exits once Unity reports isDone, sending the outcome through the switch
                    // below.
                    if (cancellation.IsCancellationRequested)
                    {
                        operation.Abort();
                    }
                }

                switch (operation.result)
                {
                    case UnityWebRequest.Result.ConnectionError:
                    case UnityWebRequest.Result.ProtocolError:
                    case UnityWebRequest.Result.DataProcessingError:
                        if (OnError != null || errorAction != null)
                        {
                            // The result name, for example "ProtocolError", fills the
                            // DownloadHandlerText slot. Everything the callbacks need is copied
                            // before the request is disposed on the next line.
                            string resultName = operation.result.ToString();
                            ApiError error = new ApiError(operation.responseCode, identity, operation.error, resultName, operation.GetResponseHeaders());
                            operation.Dispose();
                            
                            OnError?.Invoke(error);
                            errorAction?.Invoke(error);
                        }
                        break;
                    case UnityWebRequest.Result.Success:
                    default:
                        if (operation.downloadedBytes == 0)
                        {
                            // The warning is skipped for PUT, but the empty path still runs for
                            // every method.
                            if (operation.method != UnityWebRequest.kHttpVerbPUT)
                            {
                                Debug.LogWarning($"{identity}: Rest call yielded NO result");
                            }

                            operation.Dispose();
                            if (OnEmptyResponse != null || emptyAction != null)
                            {
                                ApiEmptyResponse empty = new ApiEmptyResponse(identity);
                                OnEmptyResponse?.Invoke(empty);
                                emptyAction?.Invoke(empty);
                            }
                            yield break;
                        }
                        // Runs while still inside the using block, so handler data such as
                        // downloadHandler.data or .texture is still readable.
                        responseAction.Invoke();
                        break;
                }
            }
        }

        /// <summary>
        /// Subclasses implement the header step that is awaited before every send; the shown
        /// subclasses call Authenticate from inside AddHeaders.
        /// </summary>
        protected abstract IEnumerator AddHeaders(UnityWebRequest operation);
        protected abstract IEnumerator Authenticate(UnityWebRequest operation);
    }
}
