// Stand-in for Unity.Jobs.IJobParallelForExtensions: Schedule and Run execute every index in
// order on the calling thread; the batch count is ignored.
namespace Unity.Jobs
{
    public static class IJobParallelForExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, int arrayLength, int innerloopBatchCount, JobHandle dependsOn = default) where T : struct, IJobParallelFor
        {
            dependsOn.Complete();
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
            return default;
        }

        public static void Run<T>(this T jobData, int arrayLength) where T : struct, IJobParallelFor
        {
            for (int i = 0; i < arrayLength; i++) jobData.Execute(i);
        }

        /// <summary>Nothing to prepare: jobs are plain method calls here.</summary>
        public static void EarlyJobInit<T>() where T : struct, IJobParallelFor { }
    }
}
