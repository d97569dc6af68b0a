/*
 * Draws a line from a resource to its current mount-point parent each LateUpdate, and disables the
 * line while either end is missing. Show subscribes to the resource's OnRemoved so that removal
 * hides the view. Hide unsubscribes and clears the resource.
 */
using UnityEngine;

namespace TELSANIA.Resources
{
	public class ResourceParentIndicatorView : MonoBehaviour, IResourceParentIndicatorView
	{
		[field: SerializeField] public LineRenderer LineRenderer { get; private set; }
		public IDistributableObject Resource { get; private set; }
		
		/// <summary>
		/// One static buffer shared by all views, refilled just before each SetPositions call
		/// instead of allocating every frame.
		/// </summary>
		private static readonly Vector3[] Positions = new Vector3[2];
		
		public void Show(IDistributableObject resource)
		{
			Resource = resource;
			Resource.OnRemoved += OnRemoved;
			gameObject.SetActive(true);
		}
		
		protected virtual void LateUpdate()
		{
			if (Resource == null || Resource.MountPoints.CurrentParent == null || Resource.MountPoints.CurrentParent.Transform == null)
			{
				LineRenderer.enabled = false;
				return;
			}
			
			Positions[0] = Resource.transform.position;
			Positions[1] = Resource.MountPoints.CurrentParent.Transform.position;
			LineRenderer.SetPositions(Positions);
			LineRenderer.enabled = true;
		}
		
		public void Hide()
		{
			Resource.OnRemoved -= OnRemoved;
			Resource = null;
			
			// Unity's overloaded != treats a destroyed component as null, so SetActive is skipped
			// for a destroyed view.
			if (this != null)
			{
				gameObject.SetActive(false);
			}
		}
		
		private void OnRemoved(IDistributableObject resource)
		{
			Hide();
		}
	}
}
