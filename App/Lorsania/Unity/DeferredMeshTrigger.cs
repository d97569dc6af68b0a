/*
 * Collects the colliders that overlap a set of convex trigger mesh colliders during one physics
 * step and hands them to a callback. A caller gets an inactive instance from CreateTrigger, calls
 * Activate to place it, then AddCollider for each mesh. A coroutine waits one fixed update, passes
 * Hits to the callback, clears it and deactivates the object for reuse.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Lorsania.Unity
{
	public class DeferredMeshTrigger : MonoBehaviour, IDeferredMeshTrigger
	{
		/// <summary>
		/// Shared parent of every created trigger, made on the first CreateTrigger call.
		/// </summary>
		private static Transform _root;

		private static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();

		/// <summary>
		/// Pooled colliders; only the first _activeColliders entries are enabled in the current
		/// activation.
		/// </summary>
		private readonly List<MeshCollider> Colliders = new List<MeshCollider>();

		private readonly HashSet<Collider> Hits = new HashSet<Collider>();
		private int _activeColliders;

		string IDeferredMeshTrigger.name { get => name; set => name = value; }

		public static DeferredMeshTrigger CreateTrigger()
		{
			if (_root == null)
				_root = new GameObject("DeferredMeshTriggers").transform;
			var gameObject = new GameObject();
			gameObject.SetActive(false);
			gameObject.transform.parent = _root;
			return gameObject.AddComponent<DeferredMeshTrigger>();
		}

		public event System.Action<HashSet<Collider>> ProcessHits;

		protected virtual void Awake()
		{
			// A kinematic Rigidbody lets the trigger colliders raise trigger messages while the
			// object moves only by script.
			gameObject.AddComponent<Rigidbody>().isKinematic = true;
		}

		public void Activate(Vector3 position, Quaternion rotation, int layer, System.Action<HashSet<Collider>> processHits)
		{
			transform.SetPositionAndRotation(position, rotation);
			gameObject.layer = layer;
			ProcessHits = processHits;
			Hits.Clear();
			// Colliders from the previous activation are switched off here, so AddCollider must
			// follow Activate.
			for (var i = 0; i < _activeColliders; i++)
				Colliders[i].enabled = false;
			_activeColliders = 0;
			gameObject.SetActive(true);
			StartCoroutine(DeferredProcessHits());
		}

		public MeshCollider AddCollider()
		{
			if (_activeColliders >= Colliders.Count)
			{
				_activeColliders += 1;
				var collider = gameObject.AddComponent<MeshCollider>();
				// Unity mesh colliders can only act as triggers when convex.
				collider.convex = true;
				collider.isTrigger = true;
				collider.cookingOptions = MeshColliderCookingOptions.None;
				Colliders.Add(collider);
				return collider;
			}
			else
			{
				var collider = Colliders[_activeColliders++];
				collider.enabled = true;
				return collider;
			}
		}

		protected virtual void OnTriggerEnter(Collider collider)
		{
			Hits.Add(collider);
		}

		protected virtual void OnTriggerStay(Collider collider)
		{
			// Stay re-adds colliders so overlaps present at placement are caught; the set drops
			// duplicates.
			OnTriggerEnter(collider);
		}

		private IEnumerator DeferredProcessHits()
		{
			// The wait gives physics one step to raise trigger callbacks for the new placement.
			yield return WaitForFixedUpdate;
			try
			{
				if (ProcessHits == null)
					yield break;
				ProcessHits(Hits);
			}
			finally
			{
				ProcessHits = null;
				Hits.Clear();
				gameObject.SetActive(false);
			}
		}

		public void AddRenderers(Material material = null)
		{
			foreach (var collider in Colliders)
			{
				var child = new GameObject(collider.sharedMesh.name);
				child.transform.parent = transform;
				child.transform.localPosition = default;
				child.transform.localRotation = Quaternion.identity;
				child.AddComponent<MeshFilter>().sharedMesh = collider.sharedMesh;
				child.AddComponent<MeshRenderer>().sharedMaterial = material;
			}
		}
	}
}
