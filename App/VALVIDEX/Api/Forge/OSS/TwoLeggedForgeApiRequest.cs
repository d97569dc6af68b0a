/*
 * Base for two-legged requests: every instance targets the fixed TwoLeggedApi URL, and MakeRequest
 * posts Body through TwoLeggedForgeApi.Instance, deserializing the reply into T. Subclasses only
 * fill Body in their constructors, choosing the action and keys.
 */
using System.Collections.Generic;

namespace VALVIDEX.Api.Forge.OSS
{
    public abstract class TwoLeggedForgeApiRequest<T> : BaseRequest<System.Action<T>>
    {
        protected RequestBody Body;

        public TwoLeggedForgeApiRequest() : base(global::LorsaniaCloud.ConsumptionAPI.TwoLeggedApi)
        {
        }

        public override void MakeRequest(System.Action<T> onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty)
        {
            // Body is a RequestBody rather than a dictionary, so the object overload serializes it
            // with Newtonsoft; under default settings, fields left unset are still sent as nulls
            // or defaults.
            TwoLeggedForgeApi.Instance.Post(Url, Body, onComplete, onError, onEmpty);
        }

        public class RequestBody
        {
            public TwoLeggedAction action;
            public string bucketKey;
            public string objectKey;
            public List<string> objectKeys;
            public string uploadKey;
            public BucketPolicy policyKey;
            public BucketRegion bucketRegion;
        }
    }
}
