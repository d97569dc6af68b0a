/*
 * Fills a folder-contents URL with a project id and folder id, issues a GET through a given API
 * client or the three-legged singleton, and turns the returned objects into Contents for the
 * callback.
 */
using VALVIDEX.Model.Forge.DataManagement;

namespace VALVIDEX.Api.Forge.DataManagement
{
    public class GetFolderContents
    {
        private const string ProjectIdIndex = ":project_id";
        private const string FolderIdIndex = ":folder_id";
        
        private const string UrlTemplate = "https://developer.api.autodesk.com/data/v1/projects/:project_id/folders/:folder_id/contents";
        
        private readonly string _url;

        public GetFolderContents(string projectId, string folderId)
        {
            _url = UrlTemplate.Replace(ProjectIdIndex, projectId).Replace(FolderIdIndex, folderId);
        }
        
        public void MakeRequest(System.Action<Contents> onComplete)
        {
            MakeRequest(onComplete, ThreeLeggedForgeApi.Instance);
        }

        public void MakeRequest<T>(System.Action<Contents> onComplete, BaseApi<T> baseApi) where T : BaseApi<T>
        {
            // The second argument is left at its default and no error handler is supplied, so only
            // a successful result reaches onComplete.
            baseApi.Get(
                _url,
                default,
                objects => onComplete(new Contents().From(objects)));
        }
    }
}
