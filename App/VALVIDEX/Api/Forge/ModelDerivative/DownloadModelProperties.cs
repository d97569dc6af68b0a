/*
 * Downloads a model's property data for one derivative and writes the raw bytes to a local file
 * before signalling completion.
 */
namespace VALVIDEX.Api.Forge.ModelDerivative
{
    public class DownloadModelProperties
    {
        private readonly string _filePath;
        private readonly string _url;

        public DownloadModelProperties(string filePath, string modelUrn, string derivativeGuid)
        {
            _filePath = filePath;
            // Trailing '=' padding is stripped before the URN goes into the path; for example
            // "abc==" becomes "abc".
            modelUrn = modelUrn.TrimEnd('=');
            _url = $"https://developer.api.autodesk.com/modelderivative/v2/designdata/{modelUrn}/metadata/{derivativeGuid}/properties";
        }

        public void MakeRequest(System.Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty)
        {
            MakeRequest(onComplete, onError, onEmpty, BaseApi<ThreeLeggedForgeApi>.Instance);
        }

        public void MakeRequest<T>(System.Action onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty, BaseApi<T> baseApi) where T : BaseApi<T>
        {
            baseApi.DownloadBuffer(
                _url, 
                null,
                bytes =>
                {
                    // The directory is created first so that writing to a new folder path can
                    // succeed.
                    FileUtilities.CreateDirectoryForFile(_filePath);
                    FileUtilities.WriteAllBytes(_filePath, bytes);
                    // Runs only after the bytes have been written.
                    onComplete();
                },
                onError, 
                onEmpty);
        }
    }
}
