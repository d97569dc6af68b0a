/*
 * Builds a top-folders URL from a hub id and project id and GETs it through the three-legged
 * singleton, converting the result to Folders.
 */
using VALVIDEX.Model.Forge.DataManagement;

namespace VALVIDEX.Api.Forge.DataManagement
{
    public class GetProjectTopFolders
    {
        private const string HubIdIndex = ":hub_id";
        private const string ProjectIdIndex = ":project_id";
        
        private const string UrlTemplate = "https://developer.api.autodesk.com/project/v1/hubs/:hub_id/projects/:project_id/topFolders";
        
        private readonly string _url;

        public GetProjectTopFolders(string hubId, string projectId)
        {
            // The hub id is substituted first, then the project id; each id is fixed at
            // construction.
            _url = UrlTemplate.Replace(HubIdIndex, hubId).Replace(ProjectIdIndex, projectId);
        }
        
        public void MakeRequest(System.Action<Folders> onComplete)
        {
            // No error handler is passed, so only success reaches the callback.
            ThreeLeggedForgeApi.Instance.Get(
                _url,
                default,
                objects => onComplete(new Folders().From(objects)));
        }
    }
}
