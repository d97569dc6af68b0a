/*
 * Helpers that grow and release persistent NativeArrays.
 */
using Unity.Collections;

namespace Lorsania.Unity
{
	public static class JobUtilities
	{
		public static void EnsureCapacity<T>(ref NativeArray<T> array, int length, int minimumLength = 16) where T : struct
		{
			if (array.Length >= length) 
				return;

			if (array.IsCreated)
				array.Dispose();
			// Growth discards old contents; a request of 5 gives 16, one of 20 gives 32.
			length = (length <= minimumLength)
				? minimumLength
				: UnityEngine.Mathf.NextPowerOfTwo(length);
			// Persistent memory stays allocated until TryDispose is called.
			array = new NativeArray<T>(length, Allocator.Persistent, NativeArrayOptions.UninitializedMemory);
		}

		public static void TryDispose<T>(ref NativeArray<T> array) where T : struct
		{
			if (array.IsCreated)
				array.Dispose();
		}
	}
}
