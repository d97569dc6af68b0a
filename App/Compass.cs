/*
 * Each frame, while its content is shown, offsets the compass texture horizontally by the main
 * camera's yaw as a fraction of a full turn.
 */
using UnityEngine;
using UnityEngine.UI;

public class Compass : MonoBehaviour
{
	[SerializeField] 
	private RawImage compassImage;
	[SerializeField] 
	private RectTransform contentRoot;
	private Transform _camera;

	private void Start()
	{
		_camera = Camera.main.transform;
	}

	private void Update()
	{
		if (!contentRoot.gameObject.activeSelf) return;
		
		compassImage.uvRect = new Rect(Mathf.Atan2(-_camera.right.z, _camera.right.x) * Mathf.Rad2Deg / 360, 0, 1f, 1);
	}
}
