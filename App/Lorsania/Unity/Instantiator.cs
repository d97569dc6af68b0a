/*
 * Wraps Unity's Object.Instantiate and Object.Destroy behind IInstantiator.
 */
using UnityEngine;

namespace Lorsania.Unity
{
	public class Instantiator : IInstantiator
	{
		public T Instantiate<T>(T item) where T : class
		{
			// The as-casts accept any class type; the result is null when the clone is not a T.
			return Object.Instantiate(item as Object) as T;
		}

		public T Instantiate<T>(T item, Transform parent, bool worldPositionStays) where T : class
		{
			return Object.Instantiate(item as Object, parent, worldPositionStays) as T;
		}

		public void DestroyGameObject(IComponent item)
		{
			Object.Destroy(item.gameObject);
		}

		public void DestroyAllAndClear<T>(System.Collections.Generic.ICollection<T> collection)
			where T : IComponent
		{
			// Destroy takes effect at frame end, but the collection is cleared at once.
			foreach (T item in collection)
				Object.Destroy(item.gameObject);
			collection.Clear();
		}
	}
}
