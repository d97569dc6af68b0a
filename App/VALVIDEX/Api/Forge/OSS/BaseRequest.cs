/*
 * Base for request objects: stores the target Url and declares a typed MakeRequest. ToString gives
 * "TypeName(url)", which serves as the identity for empty responses.
 */
namespace VALVIDEX.Api.Forge.OSS
{
    public abstract class BaseRequest<T>
    {
        protected readonly string Url;

        public BaseRequest(string url)
        {
            Url = url;
        }

        public abstract void MakeRequest(T onComplete, ApiErrorAction onError, ApiEmptyResponseAction onEmpty);

        public override string ToString()
        {
            return this.GetType().Name + $"({Url})";
        }
    }
}
