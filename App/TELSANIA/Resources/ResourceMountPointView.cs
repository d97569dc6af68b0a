/*
 * Shows a label for one mount point. Each LateUpdate moves the label to the mount point's
 * transform, gives it the main camera's rotation and scales it by distance. It deactivates itself
 * once the mount point or its transform is gone.
 */
using TMPro;
using UnityEngine;

namespace TELSANIA.Resources
{
	public class ResourceMountPointView : MonoBehaviour
	{
		[field: SerializeField] public Collider Collider { get; private set; }
		[field: SerializeField] public Renderer Renderer { get; private set; }
		[field: SerializeField] public TMP_Text Label { get; private set; }
		[field: SerializeField] public float CloseRangeThreshold { get; private set; }
		
		public ResourceMountPoint MountPoint { get; private set; }
		
		public void Show(ResourceMountPoint mountPoint)
		{
			MountPoint = mountPoint;
			Label.text = mountPoint.SceneDisplayName;
			gameObject.SetActive(true);
		}
		
		public void Hide()
		{
			if (!gameObject.IsNullOrDestroyed(true))
			{
				Label.text = "No Mount Point Assigned";
				gameObject.SetActive(false);
			}
		}
		
		protected virtual void LateUpdate()
		{
			if (MountPoint?.Transform == null)
			{
				gameObject.SetActive(false);
				return;
			}
			
			Vector3 point = MountPoint.Transform.position;
			Transform cameraTransform = UnityEngine.Camera.main.transform;
			transform.SetPositionAndRotation(point, cameraTransform.rotation);
			float distance = Vector3.Distance(point, cameraTransform.position);
			// Scale grows linearly to full size at the threshold: with CloseRangeThreshold 10, a
			// distance of 5 gives half scale and 20 clamps to 1.
			float t = Mathf.Clamp01(distance / CloseRangeThreshold);
			transform.localScale = Vector3.one * t;
		}
	}
}
