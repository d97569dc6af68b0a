// Stand-in for GLTFast.IMaterialGenerator: materials are made by the loader itself, so a
// generator is only accepted.
namespace GLTFast
{
    public interface IMaterialGenerator { }
}
