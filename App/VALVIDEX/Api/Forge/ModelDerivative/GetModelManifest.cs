/*
 * Requests a model's manifest through the given API client, passing success, error and
 * empty-response outcomes to their callbacks.
 */
using VALVIDEX.Model.Forge.ModelDerivative;

namespace VALVIDEX.Api.Forge.ModelDerivative
{
    public class GetModelManifest
    {
        private const string UrnIndex = ":urn";
        private const string UrlTemplate = "https://developer.api.autodesk.com/modelderivative/v2/designdata/:urn/manifest";
        
        private readonly string _url;
        
        public GetModelManifest(string modelUrn)
        {
            _url = UrlTemplate.Replace(UrnIndex, modelUrn);
        }
        
        public void MakeRequest<T>(System.Action<Manifest> onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, BaseApi<T> baseApi) where T : BaseApi<T>
        {
            // The typed Get deserializes straight into Manifest, unlike the sibling requests that
            // convert results with From.
            baseApi.Get<Manifest>(_url, null, onComplete, onError, onEmpty);
        }
    }
}
