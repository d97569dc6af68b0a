/*
 * Fills a projects URL with a hub id and GETs it through the three-legged singleton, converting
 * the returned objects into Projects for the callback; no error handler is passed.
 */
using VALVIDEX.Model.Forge.DataManagement;

namespace VALVIDEX.Api.Forge.DataManagement
{
    public class GetProjects
    {
        private const string HubIdIndex = ":hub_id";
        private const string UrlTemplate = "https://developer.api.autodesk.com/project/v1/hubs/:hub_id/projects";
        
        private readonly string _url;

        public GetProjects(string hubId)
        {
            _url = UrlTemplate.Replace(HubIdIndex, hubId);
        }
        
        public void MakeRequest(System.Action<Projects> onComplete)
        {
            ThreeLeggedForgeApi.Instance.Get(
                _url,
                default,
                objects => onComplete(new Projects().From(objects)));
        }
    }
}
