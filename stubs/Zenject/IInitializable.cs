// Stand-in for Zenject: IInitializable, run by the context's MonoKernel after the container resolved.
namespace Zenject
{
    public interface IInitializable
    {
        void Initialize();
    }
}
