/*
 * Fills an item-versions URL with a project id and item id, then issues a GET through a given API
 * client or the three-legged singleton and converts the result to Versions for the callback.
 */
using VALVIDEX.Model.Forge.DataManagement;

namespace VALVIDEX.Api.Forge.DataManagement
{
    public class GetItemVersions
    {
        private const string ProjectIdIndex = ":project_id";
        private const string ItemIdIndex = ":item_id";
        
        private const string UrlTemplate = "https://developer.api.autodesk.com/data/v1/projects/:project_id/items/:item_id/versions";
        
        private readonly string _url;

        public GetItemVersions(string projectId, string itemId)
        {
            _url = UrlTemplate.Replace(ProjectIdIndex, projectId).Replace(ItemIdIndex, itemId);
        }
        
        public void MakeRequest(System.Action<Versions> onComplete)
        {
            MakeRequest(onComplete, ThreeLeggedForgeApi.Instance);
        }

        public void MakeRequest<T>(System.Action<Versions> onComplete, BaseApi<T> baseApi) where T : BaseApi<T>
        {
            // No error handler is supplied, so only a successful response reaches onComplete.
            baseApi.Get(
                _url,
                default,
                objects => onComplete(new Versions().From(objects)));
        }
    }
}
