/*
 * Holds the details of a failed request (status code, the request's identity text, the error
 * message, the body text and the response headers) and formats them into a log message.
 */
using System.Collections.Generic;

namespace VALVIDEX.Api
{
    public class ApiError
    {
        public long ResponseCode { get; private set; }
        public string Identity { get; private set; }
        public string Error { get; private set; }
        public string DownloadHandlerText { get; private set; }
        public Dictionary<string, string> ResponseHeaders { get; private set; }

        public ApiError(long responseCode, string identity, string error, string downloadHandlerText, Dictionary<string, string> responseHeaders)
        {
            ResponseCode = responseCode;
            Identity = identity;
            Error = error;
            DownloadHandlerText = downloadHandlerText;
            ResponseHeaders = responseHeaders;
        }

        public void LogError(string message)
        {
            Log.Error(ToStringDetailed(message));
        }

        /// <summary>
        /// Appends only ResponseCode, Identity and Error, one per line after the message;
        /// DownloadHandlerText and ResponseHeaders are kept but not printed. Example: "Load failed"
        /// with code 404 gives "Load failed\n- ResponseCode: 404\n- Identity: …\n- Error: …".
        /// </summary>
        public string ToStringDetailed(string message)
        {
            return message
                + $"\n- {nameof(ResponseCode)}: {ResponseCode}"
                + $"\n- {nameof(Identity)}: {Identity}"
                + $"\n- {nameof(Error)}: {Error}";
        }
    }
}
