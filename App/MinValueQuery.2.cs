using Unity.Burst;
using Unity.Collections;
using Unity.Jobs;
using Unity.Mathematics;
using UnityEngine;

/*
 * MinQueryJob.cs
 * Unity utility class, job to determine the minimum value from an array.
 */
 
[BurstCompile(CompileSynchronously = true)]
public static class MinValueQuery
{
	[BurstCompile(CompileSynchronously = true)]
	public struct Job : IJob
	{
		[ReadOnly] public NativeArray<float> Values;
		[WriteOnly] public NativeArray<float> MinValue;

		public void Execute()
		{
			float min = Values[0];

			for (int i = 1; i < Values.Length; ++i)
				min = math.min(min, Values[i]);

			MinValue[0] = min;
		}
	}

#if UNITY_EDITOR
	[UnityEditor.InitializeOnLoadMethod]
#endif
	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void InitializeJobs()
	{
		IJobExtensions.EarlyJobInit<Job>();
	}
}
