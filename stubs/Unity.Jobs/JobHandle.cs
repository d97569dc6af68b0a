// Stand-in for Unity.Jobs.JobHandle: jobs run when scheduled, so a handle is always complete.
using Unity.Collections;

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public bool IsCompleted => true;

        public void Complete() { }

        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1) => default;
        public static JobHandle CombineDependencies(JobHandle job0, JobHandle job1, JobHandle job2) => default;
        public static JobHandle CombineDependencies(NativeArray<JobHandle> jobs) => default;
    }
}
