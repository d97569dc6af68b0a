// Stand-in for GLTFast.IDeferAgent: tells the loader when to yield work to later frames.
using System.Threading.Tasks;

namespace GLTFast
{
    public interface IDeferAgent
    {
        bool ShouldDefer();
        bool ShouldDefer(float duration);
        Task BreakPoint();
        Task BreakPoint(float duration);
    }
}
