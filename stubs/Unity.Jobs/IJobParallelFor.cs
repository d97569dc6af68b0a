// Stand-in for Unity.Jobs.IJobParallelFor: a job run once per index.
namespace Unity.Jobs
{
    public interface IJobParallelFor
    {
        void Execute(int index);
    }
}
