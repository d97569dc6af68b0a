// Stand-in for GLTFast.IDownloadProvider: the loader here reads files and http(s) itself, so a
// provider is only accepted.
namespace GLTFast
{
    public interface IDownloadProvider { }
}
