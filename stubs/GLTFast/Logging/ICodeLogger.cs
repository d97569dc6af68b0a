// Stand-in for GLTFast.Logging.ICodeLogger: the loader and exporters report problems through it.
namespace GLTFast.Logging
{
    public interface ICodeLogger
    {
        void Error(LogCode code, params string[] messages);
        void Error(string message);
    }
}
