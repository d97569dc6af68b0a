// Stand-in for GLTFast.ImportSettings and AnimationMethod: the loader reads no animations, so the
// setting is only kept.
namespace GLTFast
{
    public enum AnimationMethod
    {
        None,
        Legacy,
        Mecanim,
    }

    public class ImportSettings
    {
        public AnimationMethod AnimationMethod { get; set; } = AnimationMethod.Legacy;
    }
}
