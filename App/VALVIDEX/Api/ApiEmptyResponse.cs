/*
 * Holds the identity of an API response that has no body and adds it to error text: "Timeout"
 * becomes "Timeout", a new line, then "- Identity: " and the identity.
 */
using VALVIDEX.Utility;
using UnityEngine;

namespace VALVIDEX.Api
{
    public class ApiEmptyResponse
    {
        public string Identity { get; private set; }

        public ApiEmptyResponse(string identity)
        {
            this.Identity = identity;
        }

        public void LogError(string message)
        {
            Log.Error(ToStringDetailed(message));
        }

        public string ToStringDetailed(string message)
        {
            return message + "\n- Identity: " + Identity;
        }
    }
}
