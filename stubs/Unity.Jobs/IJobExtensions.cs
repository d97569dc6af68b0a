// Stand-in for Unity.Jobs.IJobExtensions: Schedule and Run execute the job on the calling thread.
namespace Unity.Jobs
{
    public static class IJobExtensions
    {
        public static JobHandle Schedule<T>(this T jobData, JobHandle dependsOn = default) where T : struct, IJob
        {
            dependsOn.Complete();
            jobData.Execute();
            return default;
        }

        public static void Run<T>(this T jobData) where T : struct, IJob => jobData.Execute();

        /// <summary>Nothing to prepare: jobs are plain method calls here.</summary>
        public static void EarlyJobInit<T>() where T : struct, IJob { }
    }
}
