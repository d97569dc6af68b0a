// Stand-in for GLTFast.Logging.LogCode: the codes the stand-in and its callers report.
namespace GLTFast.Logging
{
    public enum LogCode
    {
        None,
        Download,
        TextureInvalidType,
    }
}
