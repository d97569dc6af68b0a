/*
 * Requests hubs filtered to one account extension type through the three-legged singleton; success
 * is converted to Hubs and failures go to onError.
 */
using VALVIDEX.Model.Forge.DataManagement;

namespace VALVIDEX.Api.Forge.DataManagement
{
    public class GetHubs
    {
        private const string Url = "https://developer.api.autodesk.com/project/v1/hubs?filter[extension.type]=hubs:autodesk.bim360:Account";
        
        public void MakeRequest(System.Action<Hubs> onComplete, ApiErrorAction onError)
        {
            ThreeLeggedForgeApi.Instance.Get(
                Url,
                default,
                objects => onComplete(new Hubs().From(objects)),
                onError);
        }
    }
}
