/*
 * Each frame, shows the mesh's local bounds minimum in object, world and screen space. It compares
 * Camera.WorldToScreenPoint with a hand-built projection. The MeshFilter mesh and the transform
 * are cached in OnEnable. The manual projection runs iterations times per frame, and only its last
 * result is shown.
 */
using System;
using TMPro;
using UnityEngine;

public class ToScreenspaceTest : MonoBehaviour
{
	public Camera screenCam;

	public TextMeshProUGUI boundsminLabel;
	public TextMeshProUGUI worldBoundsminLabel;
	public TextMeshProUGUI builtinLabel;
	public TextMeshProUGUI manualLabel;

	Mesh mesh;
	Transform xForm;

	Vector4 _cameraLocalPos;

	Vector3 _screenPos;

	/// <summary>
	/// The inspector slider spans 1,000 to 1,000,000.
	/// </summary>
	[Range(1e3f, 1e6f)]
	public int iterations = 1000;

	void OnEnable()
	{
		mesh = GetComponent<MeshFilter>().sharedMesh;
		xForm = transform;
	}

	void Update()
	{
		Vector3 boundsmin = mesh.bounds.min;
		var bm4 = new Vector4(boundsmin.x, boundsmin.y, boundsmin.z, 1);
		SetLabel(bm4, boundsminLabel);

		Matrix4x4 localToWorldMatrix = xForm.localToWorldMatrix;
		// A w of 1 makes the product include translation, which gives a world-space point.
		Vector4 worldspace = localToWorldMatrix * bm4;
		SetLabel(worldspace, worldBoundsminLabel);

		SetLabel(screenCam.WorldToScreenPoint(worldspace), builtinLabel);

		int pixelWidth = screenCam.pixelWidth;
		int pixelHeight = screenCam.pixelHeight;
		// https://forum.unity.com/threads/where-does-unity-store-gameobject-screen-position-values.1231802/#:~:text=We%20use%20the%20formula%20P%20%3D%20mat4%20*%20M,object%20in%20clip%20space%2C%20M%20is%20a%20
		Matrix4x4 rendererToCameraLocalMatrix = screenCam.transform.worldToLocalMatrix * localToWorldMatrix;
		// Camera-local space goes back to world space, then through the view matrix and the
		// projection into clip space.
		Matrix4x4 cameraLocalToClipMatrix = screenCam.projectionMatrix * screenCam.worldToCameraMatrix * screenCam.transform.localToWorldMatrix;

		var pos = new Vector3();
		for (int i = 0; i < iterations; i++)
		{
			pos = DoManual(boundsmin, pixelWidth, pixelHeight, rendererToCameraLocalMatrix, cameraLocalToClipMatrix);
		}
		SetLabel(pos, manualLabel);
	}

	Vector3 DoManual(Vector3 boundsmin, int pixelWidth, int pixelHeight, Matrix4x4 rendererToCameraLocalMatrix, Matrix4x4 cameraLocalToClipMatrix)
	{
		var localPos = rendererToCameraLocalMatrix.MultiplyPoint(boundsmin);
		
		_cameraLocalPos.x = localPos.x;
		_cameraLocalPos.y = localPos.y;
		// Forcing z to be non-negative mirrors points behind the camera to the front.
		_cameraLocalPos.z = localPos.z < 0 ? -localPos.z : localPos.z;
		_cameraLocalPos.w = 1;
		
		// Local to clip space.
		var clipSpacePos = cameraLocalToClipMatrix * _cameraLocalPos;

		// Clip space to screen space.
		_screenPos.x = clipSpacePos.w == 0 ? 0 : (clipSpacePos.x / clipSpacePos.w + 1) * 0.5f * pixelWidth;
		// The perspective divide maps -1..1 to 0..pixel size; for example, x/w = 0 lands at
		// pixelWidth/2. When w is zero, every component is 0 instead of being divided.
		_screenPos.y = clipSpacePos.w == 0 ? 0 : (clipSpacePos.y / clipSpacePos.w + 1) * 0.5f * pixelHeight;
		// z reports the camera-local depth before the sign change above, not a clip-space value.
		_screenPos.z = clipSpacePos.w == 0 ? 0 : localPos.z;

		return _screenPos;
	}

	/// <summary>
	/// Taking object lets Vector3 and Vector4 values both format through their ToString.
	/// </summary>
	static void SetLabel(object screenPos, TextMeshProUGUI label)
	{
		label.text = $"{screenPos}";
	}
}
