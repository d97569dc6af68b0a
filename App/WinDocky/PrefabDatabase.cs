/*
 * Holds a list of prefabs that each carry a string ID and, on first access, builds a lookup from
 * ID to prefab. Prefabs with a blank ID are logged and left out.
 */
using System.Collections.Generic;
using UnityEngine;

namespace WinDocky
{
	public interface IHasIdentifier
	{
		string ID { get; }
	}

	public abstract class PrefabDatabase<T> : ScriptableObject where T : Component, IHasIdentifier
	{
		[field: SerializeField] public List<T> Prefabs { get; private set; }

		private Dictionary<string, T> _idToPrefab;

		public Dictionary<string, T> IdToPrefab
		{
			get
			{
				if (_idToPrefab == null)
				{
					_idToPrefab = new Dictionary<string, T>();

					foreach (T prefab in Prefabs)
					{
						if (string.IsNullOrWhiteSpace(prefab.ID))
						{
							Debug.LogError($"{typeof(T).Name} '{prefab.name}' has no ID", prefab);
							continue;
						}

						// Dictionary.Add throws on a duplicate ID. The map is built only once, so
						// later edits to Prefabs are not reflected in it.
						_idToPrefab.Add(prefab.ID, prefab);
					}
				}

				return _idToPrefab;
			}
		}
	}
}
